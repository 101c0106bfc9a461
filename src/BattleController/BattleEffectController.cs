/*
 * Plays the battle screen's hit and skill effects on a UI canvas. A normal attack shows a short
 * burst of shock sprites with caption sprites. A skill first flashes a yellow overlay, then either
 * stacks shock hits or sweeps rectangles in from the screen edges. Awake loads the sprites, Start
 * hides the two full-screen images, and Init loads the sound keys the effects later play, setting
 * IsInitFinish when done. ShowAttackEffect and ShowSkillEffect start child coroutines on this
 * component, give the scene controller the hit duration, and yield for that same time so callers
 * can wait on them. Objects built here with new GameObject are destroyed either by the coroutine
 * that made them or by iTween callbacks, which iTween finds by method name on this game object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace BattleController
{
    public class BattleEffectController : MonoBehaviour
    {
        /// <summary>
        /// ShowSkillEffect compares its category number against these values: Strike selects
        /// stacked shock hits, and the other four select edge-sweep rectangles whose direction is
        /// swapped after every sweep.
        /// </summary>
        private enum SkillCategory
        {
            Strike = 1,
            TopToBottom = 2,
            BottomToTop = 3,
            LeftToRight = 4,
            RightToLeft = 5
        }

        /// <summary>
        /// Used only by CreateKnuckleEffect; each knuckle's iTween move is delayed by
        /// KnuckleDisplayTime times its index, so they play one after another.
        /// </summary>
        public int MaxKnuckleObj = 2;                       //通常攻撃時の拳エフェクトオブジェクト表示数
        public float KnuckleDisplayTime = 0.25f;            //エフェクトオブジェクトの挙動時間
        /// <summary>
        /// Length of the iTween scale shake on the shock object that CreateShockEffect adds where a
        /// knuckle finished moving.
        /// </summary>
        public float ShockDisplayTime = 0.25f;              //衝撃オブジェクトの挙動時間
        public float TextDisplayTime = 0.25f;               //タイトルオブジェクト表示時間
        public int MaxTextObj = 2;					        //タイトルオブジェクト表示数

        /// <summary>
        /// Together with AttackDisplayTime this sets how long ShowAttackEffect reports and waits;
        /// with the defaults 2 and 0.5 that is 0.5 × (0.5 + 2 − 1) = 0.75 seconds.
        /// </summary>
        public int AttackMaxObj = 2;                        //ダメージエフェクトの表示数
        public float AttackDisplayTime = 0.5f;              //ヒットの表示時間
        public float SkillShockDisplayTime = 0.5f;          //スキルエフェクトの表示時間
        /// <summary>
        /// Each side sweep lasts exactly this long: the rectangle moves for the whole time, grows
        /// to full height in the first half and shrinks back in the second, so a skill with count
        /// hits runs for this value times count.
        /// </summary>
        public float SkillSideDisplayTime = 0.2f;           //スキルエフェクトの左右から出てくる長方形の表示時間

        public float StraightLineAddAlpha = 0.1f;           //スキルエフェクトの黄色いやつのアルファ値増加分

        /// <summary>
        /// Offset added to each knuckle's start position to get the point it moves to; odd-indexed
        /// knuckles have the resulting x negated.
        /// </summary>
        public Vector3 MoveKnuckle;

        /// <summary>
        /// Both images are set to alpha 0 in Start and only raised by the flash coroutines, which
        /// end by writing alpha 0 again, so they stay invisible between effects.
        /// </summary>
        [SerializeField] private Image CriticalImage;        //会心ヒット画像
        [SerializeField] private Image DeadlyImage;          //必殺技エフェクト画像

        /// <summary>
        /// Set only at the very end of Init, after the second sound-load wait; IsInitFinish exposes
        /// it so other code can wait until the sound keys are loaded.
        /// </summary>
        private bool _isInitFinish = false;

        //イニシャライズが完了しているかどうか
        public bool IsInitFinish { get { return _isInitFinish; } }

        //シーンコントローラーセット
        public SceneController.BaseBattleSceneController SceneCtrl{ set{ _sceneCtrl = value;} }

        /// <summary>
        /// Must be assigned through SceneCtrl before ShowAttackEffect or ShowSkillEffect runs,
        /// because both call RequestShowEnemyAttackHitEffect on it without a null check.
        /// </summary>
        private SceneController.BaseBattleSceneController _sceneCtrl = null;

        //各テクスチャの参照
        Sprite KnuckleSprite = null;
        Sprite ShockSprite = null;              //海外では"ヒット"にあたるアニメーションの画像
        Sprite TextOneSprite = null;            //アッパーみたいな表示の画像
        Sprite TextTweSprite = null;            //バレットみたいな表示の画像
        Sprite StraightLineSprite = null;       //必殺技発動時の光線表現画像
        Sprite SideAttackSprite = null;         //必殺技の攻撃判定表示の画像

        // Use this for initialization
        void Awake()
        {
            // Loading in Awake makes the sprites ready before Start or any effect coroutine runs;
            // the Create methods check their sprite for null and just log and stop if a load
            // returned nothing.
            GameManager.ResourceManager mng = GameManager.ResourceManager.Instance;
            ShockSprite = mng.LoadAsset<Sprite>(Define.Path.Resources.Textures + "/battle_shock_effect");
            TextOneSprite = mng.LoadAsset<Sprite>(Define.Path.Resources.Textures + "/battle_text_effect_01");
            TextTweSprite = mng.LoadAsset<Sprite>(Define.Path.Resources.Textures + "/battle_text_effect_02");
            StraightLineSprite = mng.LoadAsset<Sprite>(Define.Path.Resources.Textures + "/battle_straight_lines");
            SideAttackSprite = mng.LoadAsset<Sprite>(Define.Path.Resources.Textures + "/battle_side_attack_effect");
        }

        void Start()
        {
            // The deadly image's sprite is assigned after the alpha is cleared, so the newly
            // loaded sprite never shows until ShowDeadlyEffect raises the alpha.
            CriticalImage.color = new Color(1f, 1f, 1f, 0f);
            DeadlyImage.color = new Color(1f, 1f, 1f, 0f);

            //Resourceからロードするように変更
            DeadlyImage.sprite = GameManager.ResourceManager.Instance.LoadAsset<Sprite>("battle_deadly_effect");
        }

        void OnDestroy()
        {
        }


        /// <summary>
        /// Must run as a coroutine. It waits on IsFinishLoad twice: first so the sound manager is
        /// ready before LoadSE is called, then again so the loads queued here are done before
        /// _isInitFinish is set. The keys temp1001, free1001 and 3006 are the ones later passed to
        /// PlayOneShotSE by the hit effects.
        /// </summary>
        public System.Collections.IEnumerator Init()
        {

            while (!GameManager.SoundManager.Instance.IsFinishLoad)
            {
                yield return null;
            }

            //SEの読み込み
            GameManager.SoundManager.Instance.LoadSE("temp1001");//通常攻撃①
            GameManager.SoundManager.Instance.LoadSE("free1001");//敵攻撃②
            GameManager.SoundManager.Instance.LoadSE("3006");//妖怪専用攻撃③
            GameManager.SoundManager.Instance.LoadSE("1024");//必殺発動
            GameManager.SoundManager.Instance.LoadSE("3015");//必殺（物理）

            while (!GameManager.SoundManager.Instance.IsFinishLoad)
            {
                yield return null;
            }

            _isInitFinish = true;
        }

        //攻撃時に表示するエフェクトを呼び出すコルーチン
        public IEnumerator ShowAttackEffect()
        {
            // Both coroutines start without being awaited, so the shock hits and captions run side
            // by side while this coroutine only waits out animationTime.
            StartCoroutine(CreateAttackEffect());
            StartCoroutine(CreateTextEffect(MaxTextObj, TextDisplayTime, 0f, 0.5f));

            float animationTime;
            // Trace with the defaults: CreateAttackEffect shows hit 0 at 0 s and then waits 0.25
            // s, so hit 1 appears at 0.25 s and ends 0.5 s later at 0.75 s, which equals 0.5 ×
            // (0.5 + 2 − 1). With a single object the time is one display time.
            if (AttackMaxObj > 1)
                animationTime = AttackDisplayTime * (0.5f + AttackMaxObj - 1f);
            else
                animationTime = AttackDisplayTime;
            

            // The scene controller gets the same duration this coroutine then waits, before the
            // wait starts.
            _sceneCtrl.RequestShowEnemyAttackHitEffect(animationTime);
            yield return new WaitForSeconds(animationTime);
        }

        //スキル時のエフェクト呼び出しコルーチン
        public IEnumerator ShowSkillEffect(int pos, int count, int category)
        {
            //範囲チェック
            if (pos < 1 || pos > 3)
                pos = 2;

            // Out-of-range input is replaced, not rejected: count falls back to 1 and category to
            // Strike. Categories 6 to 999 pass this check and go to the default branches, which
            // behave like RightToLeft.
            if (count < 1 || count > 5)
                count = 1;

            if (category < 1 || category > 999)
                category = (int)SkillCategory.Strike;

            // Vertical anchors for pos 1 to 3 (y 40, −40, −120). Because pos was clamped to 1–3
            // above, with 2 as the fallback, basePos[pos - 1] is always in range.
            Vector3[] basePos = new Vector3[3];
            basePos[0] = new Vector3(0f, 40f, 0f);
            basePos[1] = new Vector3(0f, -40f, 0f);
            basePos[2] = new Vector3(0f, -120f, 0f);

            //画面が黄色くなる演出
            yield return StartCoroutine(ShowDeadlyEffect());

            // The yellow flash has already finished before either branch starts, which adds about
            // 0.25 s (a 0.05 s fade-in plus a 0.2 s fade-out) ahead of the hits.
            if (category == (int)SkillCategory.Strike)
            {
                // Strike spaces its hits at 30% of SkillShockDisplayTime. With the default 0.5 and
                // count 3, displayTime is 0.15 and animationTime is 0.15 × (0.5 + 3 − 1) = 0.375
                // s.
                float displayTime = SkillShockDisplayTime * 0.3f;
                StartCoroutine(CreateTextEffect(count, displayTime, 0f, 0.75f));

                float animationTime;
                if (count > 1)
                    animationTime = displayTime * (0.5f + count - 1f);
                else
                    animationTime = displayTime;

                //黄色い光をさす演出コルーチン
                StartCoroutine(PlayStraightLineAnimation(animationTime));

                _sceneCtrl.RequestShowEnemyAttackHitEffect(animationTime);
                // Not awaited. CreateSkillShockEffect spaces its hits by displayTime and then
                // waits animationTime more, so with count 3 it keeps running for 0.45 + 0.375 s,
                // past this coroutine's own wait.
                StartCoroutine(CreateSkillShockEffect(basePos[pos - 1], count, displayTime, animationTime));

                yield return new WaitForSeconds(animationTime);
            }
            else
            {
                // Captions start half a sweep late, when the first rectangle has reached full
                // height. The sweep total is SkillSideDisplayTime × count, e.g. 0.2 × 3 = 0.6 s.
                StartCoroutine(CreateTextEffect(count, SkillSideDisplayTime, SkillSideDisplayTime * 0.5f, 0.75f));
                float animationTime = SkillSideDisplayTime * count;

                //黄色い光をさす演出コルーチン
                StartCoroutine(PlayStraightLineAnimation(animationTime));

                _sceneCtrl.RequestShowEnemyAttackHitEffect(animationTime);
                // Each sweep is awaited, and CreateSkillSideEffect yields for exactly
                // SkillSideDisplayTime, so the loop takes the same time that was reported to the
                // scene controller.
                for (int i = 0; i < count; ++i)
                {
                    yield return StartCoroutine(CreateSkillSideEffect(basePos[pos - 1], category));
                    // The direction flips after every sweep so consecutive rectangles come from
                    // opposite sides: starting at LeftToRight with count 3 gives LeftToRight,
                    // RightToLeft, LeftToRight. Unknown categories land in default and continue as
                    // LeftToRight.
                    switch ((SkillCategory)category)
                    {
                        case SkillCategory.TopToBottom:
                            category = (int)SkillCategory.BottomToTop;
                            break;

                        case SkillCategory.BottomToTop:
                            category = (int)SkillCategory.TopToBottom;
                            break;

                        case SkillCategory.LeftToRight:
                            category = (int)SkillCategory.RightToLeft;
                            break;

                        case SkillCategory.RightToLeft:
                        default:
                            category = (int)SkillCategory.LeftToRight;
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Fades CriticalImage in and out. Alpha rises as elapsed × 20, reaching about 1 at 0.05 s,
        /// then falls the same way over another 0.05 s. Alpha is written before time is added, so
        /// each ramp's first frame uses 0 elapsed, and the last line forces alpha 0 whatever the
        /// final frame left.
        /// </summary>
        public IEnumerator ShowCriticalEffect()
        {
            Color color = new Color(1f, 1f, 1f, 0f);
            float deltaTime = 0f;
            while (deltaTime < 0.05f)
            {
                color.a = deltaTime * 20f;
                CriticalImage.color = color;
                yield return null;
                deltaTime += Time.deltaTime;
            }

            deltaTime = 0f;
            while (deltaTime < 0.05f)
            {
                color.a = 1.0f - (deltaTime * 20f);
                CriticalImage.color = color;
                yield return null;
                deltaTime += Time.deltaTime;
            }

            color.a = 0f;
            CriticalImage.color = color;
        }

        //開放処理を行わないと再度サイズが違うテクスチャ読み込んだ時にデータサイズ回りで怒られるので
        //開放できないとResourceから持ってきた素材を編集できないので
        public void ReleaseTextures()
        {
            // Destroys each sprite's texture and then the sprite. Afterwards Unity's overloaded
            // null comparison makes these fields read as null, so the Create methods log and stop
            // instead of drawing. The sprites are loaded only in Awake.
            Object.Destroy(ShockSprite.texture);
            Object.Destroy(ShockSprite);

            Object.Destroy(TextOneSprite.texture);
            Object.Destroy(TextOneSprite);

            Object.Destroy(TextOneSprite.texture);
            Object.Destroy(TextOneSprite);

            Object.Destroy(TextTweSprite.texture);
            Object.Destroy(TextTweSprite);

            Object.Destroy(StraightLineSprite.texture);
            Object.Destroy(StraightLineSprite);

            Object.Destroy(SideAttackSprite.texture);
            Object.Destroy(SideAttackSprite);
        }

        /// <summary>
        /// 通常攻撃時のエフェクト表示
        /// </summary>   
        private IEnumerator CreateAttackEffect()
        {
            if (ShockSprite == null)
            {
                Debug.Log("Cannnot image loading");
                yield break;
            }

            GameManager.ResourceManager resourceMng = GameManager.ResourceManager.Instance;
            // The prefab is loaded on every call. Each instance's behaviour comes from
            // ShockEffectObjController.StartEffect, which receives the index, sprite, display
            // time, position and scale.
            RectTransform prefab = resourceMng.LoadAsset<RectTransform>(Define.Path.Resources.BattlePrefabs + "/ShockEffect");

            for (int i = 0; i < AttackMaxObj; i++)
            {
                RectTransform rect = (RectTransform)Instantiate(prefab);
                // Passing false keeps the prefab's local layout, so the position set below is
                // relative to this effect root.
                rect.SetParent(transform, false);

                Vector3 pos = Vector3.zero;
                // Random.Range with int arguments excludes the upper bound, so this is always 1
                // and x is 50, mirrored to −50 about half the time. y is 1 or 2 times 20 minus 50,
                // i.e. −30 or −10.
                pos.x = Random.Range(1, 2) * 50f;
                if (Random.Range(0, 10000) > 5000)
                {
                    pos.x *= -1;
                }
                pos.y = Random.Range(1, 3) * 20 - 50;

                //大きさ
                Vector3 scale = new Vector3(0.75f, 0.75f, 1f);

                ObjectController.ShockEffectObjController effectCtrl = rect.GetComponent<ObjectController.ShockEffectObjController>();
                effectCtrl.StartEffect(i, ShockSprite, AttackDisplayTime, pos, scale);

                GameManager.SoundManager.Instance.PlayOneShotSE("temp1001", 0);

                // The wait grows with the index: 0.25 s after hit 0 and 0.75 s after hit 1 with
                // the defaults, so with more objects the gaps widen rather than staying even.
                yield return new WaitForSeconds(AttackDisplayTime * 0.5f + AttackDisplayTime * i);
            }
        }

        /// <summary>
        /// 通常攻撃時のヒット画像生成（今は未使用）
        /// </summary>
        private void CreateKnuckleEffect()
        {
            if (KnuckleSprite == null)
            {
                Debug.Log("Cannnot image loading");
                return;
            }

            for (int i = 0; i < MaxKnuckleObj; ++i)
            {
                GameObject knuckleObject = new GameObject("punch");
                knuckleObject.transform.SetParent(transform, false);

                Image image = knuckleObject.AddComponent<Image>();
                image.enabled = false;
                image.sprite = KnuckleSprite;

                Vector3 pos = Vector3.zero;
                // x is 10 or 20 and y is −40 or −30. movePos is taken before the sign flip below,
                // so an even knuckle starts at −x and ends at x + MoveKnuckle.x, while an odd one
                // starts at x and ends at the negated destination.
                pos.x = Random.Range(1, 3) * 10;
                pos.y = Random.Range(1, 3) * 10 - 50;

                Vector3 movePos = pos;
                movePos += MoveKnuckle;
                if (i % 2 == 0)
                {
                    pos.x *= -1;
                    knuckleObject.transform.eulerAngles = new Vector3(0f, 0f, 315f);
                }
                else
                {
                    knuckleObject.transform.eulerAngles = new Vector3(0f, 0f, 45f);
                    knuckleObject.transform.localScale = new Vector2(-1f, 1f);
                    movePos.x *= -1;
                }
                RectTransform rect = knuckleObject.GetComponent<RectTransform>();
                rect.localPosition = pos;

                // iTween calls ShowImageObject and RemoveAndCreateObject by name on this game
                // object, so those private methods must keep their names and single parameter. The
                // image stays disabled until the delayed move actually starts.
                iTween.MoveTo(knuckleObject, iTween.Hash("position", movePos, "time", KnuckleDisplayTime, "delay", KnuckleDisplayTime * i, "islocal", true,
                                       "easetype", iTween.EaseType.linear, "onstart", "ShowImageObject",
                                       "onstarttarget", gameObject, "onstartparams", image,
                                       "oncompletetarget", gameObject, "oncomplete", "RemoveAndCreateObject", "oncompleteparams", rect));
            }
        }      
        
        /// <summary>
        /// 妖怪専用攻撃時のエフェクト生成
        /// </summary>
        /// <param name="basePos">ベース位置</param>
        /// <param name="count">生成するエフェクトの数</param>
        /// <param name="time">エフェクトの挙動時間</param>
        /// <param name="animationTime">エフェクトの挙動時間</param>
        private IEnumerator CreateSkillShockEffect(Vector3 basePos, int count, float time, float animationTime)
        {
            if (ShockSprite == null)
            {
                Debug.Log("Cannnot image loading");
                yield break;
            }

            GameManager.ResourceManager resourceMng = GameManager.ResourceManager.Instance;
            RectTransform prefab = resourceMng.LoadAsset<RectTransform>(Define.Path.Resources.BattlePrefabs + "/ShockEffect");

            for (int i = 0; i < count; ++i)
            {
                RectTransform rect = (RectTransform)Instantiate(prefab);
                rect.SetParent(transform, false);

                Vector3 pos = Vector3.zero;
                pos.x = Random.Range(1, 2) * 50f;
                if (Random.Range(0, 10000) > 5000)
                {
                    pos.x *= -1;
                }
                pos.y = Random.Range(1, 3) * 20 - 50;

                //大きさ
                Vector3 scale = new Vector3(3f, 3f, 1f) / count;

                // Hits shrink as more are stacked: the scale is 3 for one hit, 1 for three and 0.6
                // for five.
                ObjectController.ShockEffectObjController effectCtrl = rect.GetComponent<ObjectController.ShockEffectObjController>();
                effectCtrl.StartSkillEffect(i, ShockSprite, time, pos, scale);

                GameManager.SoundManager.Instance.PlayOneShotSE("3006", 0);

                // Hits are spaced by time; the last wait, after the loop, keeps the coroutine
                // alive for animationTime more.
                yield return new WaitForSeconds(time);
            }

            yield return new WaitForSeconds(animationTime);
        }

        /// <summary>
        /// スキルの画面端から出てくるエフェクト生成
        /// </summary>
        /// <param name="basePos">ベース位置</param>
        /// <param name="category">スキルカテゴリー</param>
        private IEnumerator CreateSkillSideEffect(Vector3 basePos, int category)
        {
            if (SideAttackSprite == null)
            {
                Debug.Log("Cannnot image loading");
                yield break;
            }

            // Created disabled so nothing is drawn at the default position before iTween's onstart
            // callback enables it at the start point.
            GameObject effectObject = new GameObject("side_attack"); 
            effectObject.transform.SetParent(transform, false);

            Image image = effectObject.AddComponent<Image>();
            image.enabled = false;
            image.sprite = SideAttackSprite;

            RectTransform rect = effectObject.GetComponent<RectTransform>();

            Vector3 startPos = basePos;
            Vector3 endPos = basePos;

            // Vertical cases offset basePos by +200 and −300 and rotate ±90°. Horizontal cases
            // overwrite x outright, so LeftToRight runs from x 200 to −300 with the sprite flipped
            // by a negative x scale, and RightToLeft runs from −300 to 200. Every case starts with
            // y scale 0 so the rectangle opens from a flat line.
            switch ((SkillCategory)category)
            {
                case SkillCategory.TopToBottom:
                    startPos.y += 200;
                    endPos.y -= 300;
                    rect.localScale = new Vector3(1f, 0f, 1f);
                    rect.eulerAngles = new Vector3(0f, 0f, -90f);
                    break;

                case SkillCategory.BottomToTop:
                    startPos.y -= 300;
                    endPos.y += 200;
                    rect.localScale = new Vector3(1f, 0f, 1f);
                    rect.eulerAngles = new Vector3(0f, 0f, 90f);
                    break;

                case SkillCategory.LeftToRight:
                    startPos.x = 200;
                    endPos.x = -300;
                    rect.localScale = new Vector3(-1f, 0f, 1f);
                    break;

                case SkillCategory.RightToLeft:
                default:
                    startPos.x = -300;
                    endPos.x = 200;
                    rect.localScale = new Vector3(1f, 0f, 1f);
                    break;
            }
            // The new object sits at local zero after SetParent with false, so adding startPos
            // places it exactly at the start point; 600×600 is its drawn size.
            rect.localPosition += startPos;
            rect.sizeDelta = new Vector2(600f, 600f);

            iTween.MoveTo(effectObject, iTween.Hash("position", endPos, "time", SkillSideDisplayTime, "islocal", true,
                                    "onstart", "ShowImageObject",
                                    "onstarttarget", gameObject, "onstartparams", image,
                                    "oncompletetarget", gameObject, "oncomplete", "RemoveObject", "oncompleteparams", effectObject,
                                    "easetype", iTween.EaseType.linear));

            // Scaling to full height over the first half, then shrinking in
            // ReverseSideAttackScaleTo over the second half, matches the move time, so the
            // rectangle is flat again when RemoveObject destroys it.
            iTween.ScaleTo(effectObject, iTween.Hash("y", 1.0f, "time", SkillSideDisplayTime * 0.5f, "oncompletetarget", gameObject,
                                    "oncomplete", "ReverseSideAttackScaleTo", "oncompleteparams", effectObject,
                                    "easetype", iTween.EaseType.linear));

            // One sound plays at launch and one at mid-sweep. The two half waits add up to
            // SkillSideDisplayTime, which the skill loop relies on.
            GameManager.SoundManager.Instance.PlayOneShotSE("free1001", 0);
            yield return new WaitForSeconds(SkillSideDisplayTime * 0.5f);

            GameManager.SoundManager.Instance.PlayOneShotSE("temp1001", 0);
            yield return new WaitForSeconds(SkillSideDisplayTime * 0.5f);
        }

        /// <summary>
        ///通常攻撃　ヒットオブジェクト終了後に呼びだすヒット用の表示を行うオブジェクト 
        /// </summary>
        /// <param name="pos">生成位置</param>
        private void CreateShockEffect(Vector3 pos)
        {
            if (ShockSprite == null)
            {
                Debug.Log("Cannnot image loading");
                return;
            }

            GameObject shockObject = new GameObject("shock");
            shockObject.transform.SetParent(transform, false);

            Image image = shockObject.AddComponent<Image>();
            image.enabled = false;
            image.sprite = ShockSprite;

            RectTransform rect = shockObject.GetComponent<RectTransform>();
            // Sets the world position because RemoveAndCreateObject passes the finished knuckle's
            // world position.
            rect.position = pos;

            // The shock object stays hidden until the shake starts and is destroyed by
            // RemoveObject when the shake completes.
            iTween.ShakeScale(shockObject, iTween.Hash("x", 2, "y", 2, "time", ShockDisplayTime,
                                          "onstart", "ShowImageObject",
                                          "onstarttarget", gameObject, "onstartparams", image,
                                          "oncompletetarget", gameObject, "oncomplete", "RemoveObject", "oncompleteparams", shockObject));
        }


        /// <summary>
        /// お決まりのキャッチコピー演出を表示するオブジェクト生成
        /// ※前と後で処理が違うので分けないほうがいい。
        /// </summary>
        private IEnumerator CreateTextEffect(int objCount, float time, float delay = 0f, float scale = 0.5f)
        {
            // The sprite check comes before the delay, so a missing sprite stops the captions
            // immediately.
            if (TextOneSprite == null || TextTweSprite == null)
            {
                Debug.Log("Cannnot image loading");
                yield break;
            }

            yield return new WaitForSeconds(delay);

            GameManager.ResourceManager resourceMng = GameManager.ResourceManager.Instance;
            RectTransform prefab = resourceMng.LoadAsset<RectTransform>(Define.Path.Resources.BattlePrefabs + "/TextEffect");

            for (int i = 0; i < objCount; i++)
            {
				RectTransform rect = (RectTransform)Instantiate (prefab);
				rect.SetParent (transform, false);

                Sprite sprite;
                // Gives either caption sprite about an even chance.
                if (Random.Range(1, 10000) > 5000)
                {
                    sprite = TextOneSprite;
                }
                else
                {
                    sprite = TextTweSprite;
                }

				Vector3 pos = Vector3.zero;
				// Random.Range(4, 5) is always 4, so x is 200, and even indices are mirrored to
				// −200, giving captions on the left, then the right. y is −1 or 0 times 30 plus
				// 100, i.e. 70 or 100.
				pos.x = Random.Range (4, 5) * 50;
				pos.y = Random.Range (-1, 1) * 30 + 100f;

				if (i % 2 == 0) {
					pos.x *= -1;
				}

				//拡大率
				Vector3 v3Scale = new Vector3 (scale, scale, 1.0f);
				ObjectController.TextEffectObjController effectCtrl = rect.GetComponent< ObjectController.TextEffectObjController >();
				effectCtrl.StartEffect (i, sprite, time, pos, v3Scale);

				// Each caption waits one display time before the next, so objCount captions take
				// objCount × time after the delay.
				yield return new WaitForSeconds (time);
			}
        }

        /// <summary>
        /// スキルに入る時の黄色い演出
        /// </summary>            
        private IEnumerator ShowDeadlyEffect()
        {
            // Alpha climbs as elapsed × 12, so the first ramp peaks near 0.6 at 0.05 s. The second
            // ramp starts at (0.2 − 0) × 3 = 0.6 and falls to 0 over 0.2 s, so the tint never
            // reaches full opacity.
            Color color = new Color(1f, 1f, 1f, 0f);
            float deltaTime = 0f;

            while (deltaTime < 0.05f)
            {
                color.a = deltaTime * 12f;
                DeadlyImage.color = color;
                yield return null;
                deltaTime += Time.deltaTime;
            }

            deltaTime = 0f;
            while (deltaTime < 0.2f)
            {
                color.a = (0.2f - deltaTime) * 3f;
                DeadlyImage.color = color;
                yield return null;
                deltaTime += Time.deltaTime;
            }

            // Forces alpha 0 because the last frame of the fade-out writes a value slightly above
            // zero.
            color.a = 0f;
            DeadlyImage.color = color;
        }

        /// <summary>
        /// 黄色いビームのやつ
        /// </summary>
        private IEnumerator PlayStraightLineAnimation(float time, float delay=0f)
        {
            //色情報
            Color currentColor = new Color(1.0f, 1.0f, 1.0f, 0f);

            GameObject lineObject = new GameObject("line");
            lineObject.transform.SetParent(transform, false);

            Image lineImg = lineObject.AddComponent<Image>();
            lineImg.sprite = StraightLineSprite;
            lineImg.color = currentColor;

            //キャンバスサイズは640x480で固定なのでそれに合わせる
            RectTransform rect = lineObject.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(640f,480f);

            if (delay > 0.0f)
                yield return new WaitForSeconds(delay);

            //加算値計算
            float addAlpha = 1.0f / time;
            float animationTime = 0f;

            //表示が終わるタイミング＝最大時間の８割まで最大値で表示を行う
            while (animationTime < time * 0.8f)
            {                
                //次に加算値を加えると
                //どうなるのかチェック（０以下、もしくは1？）
                float nextAlpha = currentColor.a + addAlpha;
                // The step 1/time is added once per frame, not scaled by deltaTime, so short times
                // reach full alpha at once: for time 0.375 the step is about 2.67 and the first
                // frame already clamps to 1. Zeroing the step then holds full alpha for the rest
                // of this phase.
                if (nextAlpha > 1.0f)
                {
                    nextAlpha = 1.0f;
                    addAlpha = 0.0f;
                }
                currentColor.a = nextAlpha;

                //アルファ値を入れて更新
                lineImg.color = currentColor;

                animationTime += Time.deltaTime;
                yield return null;
            }

            // The last 20% of time fades out by 1/time per frame, clamped at 0. Only elapsed time
            // ends the loops, so the line object is destroyed once time has passed in total.
            currentColor.a = 1.0f;
            lineImg.color = currentColor;
            addAlpha = -1.0f / time;

            while (animationTime < time)
            {
                float nextAlpha = currentColor.a + addAlpha;
                if (nextAlpha < 0f)
                {
                    nextAlpha = 0f;
                    addAlpha = 0.0f;
                }
                currentColor.a = nextAlpha;
                lineImg.color = currentColor;

                animationTime += Time.deltaTime;
                yield return null;
            }

            //エフェクトオブジェクト排除
            Object.Destroy(lineObject);
        }

        /// <summary>
        /// iTween completion target. It tolerates null, so a callback for an object that is already
        /// destroyed does nothing.
        /// </summary>
        private void RemoveObject(GameObject obj)
        {
            if (obj == null)
                return;

            Object.Destroy(obj);
        }

        /// <summary>
        /// Completion callback for knuckle moves: reads the knuckle's world position for the
        /// follow-up shock before destroying the knuckle.
        /// </summary>
        private void RemoveAndCreateObject(RectTransform rect)
        {
            if (rect == null)
                return;

            CreateShockEffect(rect.position);
            Object.Destroy(rect.gameObject);
        }

        /// <summary>
        /// onstart callback that reveals an image created disabled. It has no null check, so the
        /// image must still exist when the tween's delay ends.
        /// </summary>
        private void ShowImageObject(Image obj)
        {
            obj.enabled = true;
        }

        /// <summary>
        /// Second half of the side rectangle's pulse, started when the first ScaleTo completes; it
        /// shrinks y back to 0 over the remaining half of SkillSideDisplayTime.
        /// </summary>
        private void ReverseSideAttackScaleTo(GameObject go)
        {
            iTween.ScaleTo(go, iTween.Hash("y", 0f, "time", SkillSideDisplayTime * 0.5f,
                            "easetype", iTween.EaseType.linear));
        }
    }
}
