/*
 * Displays one battle character as a UI object made of an HP slider, name text, avatar image and
 * Animator, plus the coroutines that time its moves, HP changes, hits and death. The team
 * controller creates it, calls Init, then starts these coroutines each turn. HP and hit updates
 * wait one second plus the boss delay. Dead waits BeforeFadeOutTime plus that delay, plays Dead
 * and destroys the object half a second later. Clicking passes the user code to the parent
 * controller as the new target.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using GameManager;

namespace ObjectController.TeamBattle
{
	public class BasePlayerObjController : MonoBehaviour 
	{
		/// <summary>
		/// 基底のCoroutineの再生切れを防ぐためだけに細かく分けてる
		/// </summary>
		public const float BEFORE_MOVE_TIME = 0.5f;
		public const float ON_MOVE_TIME = 0.5f;
        public const float ON_DAMAGE_EFFECT_TIME = 0.5f;
        public const float ON_FADE_OUT_TIME = 0.25f;
        
		[SerializeField]
        protected Slider HpSlider;
		[SerializeField]
		protected Text NameText;
		[SerializeField]
		protected Image AvatarImage;

		/// <summary>
		/// ドットが描かれているRaycast範囲
        /// </summary>
		[SerializeField]
		protected RectTransform _baseRectTransform;

		/// <summary>
		/// ドットをもつレクトトランス
		/// </summary>
		[SerializeField]
		protected RectTransform AvatarRectTransform;

		/// <summary>
		/// ドット部分だけの位置
		/// </summary>
		[SerializeField]
		protected RectTransform _avatarCenterRectTransform;

		/// <summary>
		/// ドットへのアニメーションのための管理者
		/// </summary>
		[SerializeField]
		protected Animator MyAnimator;

		protected string _userCode;
		protected int _outsiderOrder;
        protected int _outsiderArrayIndex;

        protected bool OnMove;

		public static float BeforeFadeOutTime {
			get {
				return 1.5f;
			}
		}
        
        public virtual Sprite AvatarSprite {
			set {
                AvatarImage.sprite = value;
			}
		}

		public RectTransform BaseRectTransform 
		{
			get {
				return _baseRectTransform;
			}
		}

		/// <summary>
		/// getのみ
		/// </summary>
		/// <value>The avatar center rect trancform.</value>
		public RectTransform AvatarCenterRectTrancform 
		{
			get {
				return _avatarCenterRectTransform;
			}
		}

		public Vector3 LocalPosition
		{
			get
			{
				return BaseRectTransform.localPosition;
			}
			set
			{
				BaseRectTransform.localPosition = value;
			}
		}

        public string UserCode
        {
            get
            {
                return _userCode;
            }
        }

        public int OutsiderOrder {
			get {
                return _outsiderOrder;
            }
			set {
                _outsiderOrder = value;
            }
		}

        public int OutsiderArrayIndex {
            get {
                return _outsiderArrayIndex;
            }
            set {
                _outsiderArrayIndex = value;
            }
        }

		public virtual void Init(string userCode, string name, Color color, Vector3 pos, float direction, int isAttacker, float hpBarRatio)
		{
			_userCode = userCode;
			NameText.text = name;
			NameText.color = color;
			BaseRectTransform.localPosition = pos;
			
			var scale = AvatarRectTransform.localScale;
			// Attackers keep direction as the X scale and defenders flip it; direction 1 with
			// isAttacker 0 gives X scale -1.
			if (isAttacker == 1) {
				scale.x = direction;

			} else {
				scale.x = -direction;
			}
			
			AvatarRectTransform.localScale = scale;
			
			HpSlider.value = hpBarRatio;
		}

		public virtual void InitOutsider(string userCode, string name, Color color, Vector3 pos, float direction, int isAttacker, float hpBarRatio)
		{
			_userCode = userCode;
			NameText.text = name;
			NameText.color = color;
			BaseRectTransform.localPosition = pos;
			
			var scale = AvatarRectTransform.localScale;
			if (isAttacker == 1) {
				scale.x = direction;
				
			} else {
				scale.x = -direction;
			}
			
			AvatarRectTransform.localScale = scale;
			
			HpSlider.value = hpBarRatio;
		}

		public virtual IEnumerator StartMove(Vector3 pos, float direction, int isAttacker)
		{
            
			// A call that arrives during a move is dropped, not queued.
			if (OnMove) {
				yield break;
			}
			OnMove = true;
			
			if (direction != 0) {
				// Starting from Vector3.one resets Y and Z scale too; direction 0 keeps the
				// current facing.
				var scale = Vector3.one;
				if (isAttacker == 1) {
					scale.x = direction;
				} else {
					scale.x = -direction;
				}
	
				AvatarRectTransform.localScale = scale;
			}

			var move = pos - BaseRectTransform.localPosition;
            // Targets within 0.1 units skip the delay and the tween; the object only goes idle and
            // OnMove is cleared.
            if (move.magnitude <= 0.1f)
            {
                PlayIdlingAnimation();
                OnMove = false;
                yield break;
            }

			yield return new WaitForSeconds(BEFORE_MOVE_TIME);
			var time = 0.0f;

			while (time < ON_MOVE_TIME) {
				yield return null;
				// Each frame adds its share of the offset: an offset of (100, 0) at 60 fps
				// advances about 3.3 units per frame, and any overshoot on the last frame is
				// snapped back below.
				BaseRectTransform.localPosition += move * Time.deltaTime / ON_MOVE_TIME;
				time += Time.deltaTime;
			}

			BaseRectTransform.localPosition = pos;
            PlayIdlingAnimation();
			OnMove = false;
        }

		/// <summary>
		/// HPバーと名前だけの表示で呼ばれる表示切替。
		/// </summary>
		/// <param name="isShow">If set to <c>true</c> is show.</param>
		public void ShowOrHideStatus(bool isShow)
		{
			HpSlider.gameObject.SetActive(isShow);
			NameText.gameObject.SetActive(isShow);
		}

        public IEnumerator UpdateHpGauge(int hp, int maxHp,  float bossAtkAnimSec = 0)
		{
			// 演出を面白くするため、差分が発生した時は1秒後に減らす
            yield return new WaitForSeconds(1 + bossAtkAnimSec);
			// Example: hp 30 and maxHp 120 set the slider to 0.25; maxHp 0 divides by zero in
			// float and yields infinity or NaN.
			HpSlider.value = ((float)hp / (float)maxHp);
		}

		/// <summary>
		/// バーとステータスの表示順を決定する。
		/// </summary>
		/// <param name="index">Index.</param>
		public void SetSiblingIndex(int index)
        {
			transform.SetSiblingIndex(index);
		}

		/// <summary>
		/// 敵のターンになり、移動アニメーションを行う場合はこれを使って移動してもう
		/// </summary>
		/// <returns>The play ready move animation.</returns>
		public IEnumerator RequestPlayReadyMoveAnimation()
		{
			PlayReadyMoveAnimation();
			yield return null;
		}

        public IEnumerator RequestPlayDamageAnimation(float bossAtkAnimSec = 0)
        {
            yield return new WaitForSeconds(1 + bossAtkAnimSec);
            PlayDamageAnimation();
        }

		/// <summary>
		/// 一定秒数で、顔を白黒フェードアウトした後、Animationを切り替える
		/// ゲームオブジェクトの削除まで行う
		/// </summary>
		/// <returns>The dead.</returns>
        public virtual IEnumerator Dead(float bossAtkAnimSec = 0)
		{
			// The team controller uses this same delay before removing the leader mark.
			yield return new WaitForSeconds(BeforeFadeOutTime + bossAtkAnimSec);
			
			MyAnimator.Play("Dead");
			yield return new WaitForSeconds(0.5f);
			
			Destroy(gameObject);
		}

		/// <summary>
		/// 自身のゲームオブジェクトを削除する
		/// </summary>
		public void Escape()
        {
            Destroy(gameObject);
        }

		public void OnClick()
		{
			var baseTeam = transform.parent.GetComponent<BasePlayerController>();
            // The parent object must hold a BasePlayerController, otherwise this throws
            // NullReferenceException.
            baseTeam.SetTarget(_userCode);
		}

        protected virtual void Awake()
        {
            // 999 makes outsiders without an order sort last, and -1 marks an object not yet
            // placed in a display slot.
            _outsiderOrder = 999;
            _outsiderArrayIndex = -1;
        }

		/// <summary>
		/// ドットに対して起こるアニメーションを基礎待機モーションに変更する
		/// </summary>
		/// <returns>The animation.</returns>
		public virtual IEnumerator StartAnimation()
		{
			// Random.Range with ints excludes the upper bound, so the delay is 0.1 or 0.2 seconds,
			// staggering idle starts.
			var waitTime = UnityEngine.Random.Range(1, 3) * 0.1f;
			yield return new WaitForSeconds(waitTime);
			PlayIdlingAnimation();
		}

		protected virtual void PlayIdlingAnimation() {
			MyAnimator.Play("Idling");
		}

		protected virtual void PlayReadyMoveAnimation() {
			MyAnimator.Play("ReadyMove");
		}

		protected virtual void PlayDamageAnimation() {
			MyAnimator.Play("Damage");
		}

		/// <summary>
		/// 今のところ使われていない
		/// </summary>
		protected void StopAnimation()
		{
			MyAnimator.Play("None");
		}

		protected virtual IEnumerator StartFadeout()
		{
			var currentColor = AvatarImage.color;
			// The rate is fixed from the starting alpha, so the fade lasts about 0.25 seconds;
			// from alpha 1 it drops 4 per second. Alpha is clamped at 0, which also ends the loop.
			var subAlphaVal = currentColor.a / ON_FADE_OUT_TIME;
			while (currentColor.a > 0) {
				yield return null; 

				currentColor.a -= subAlphaVal * Time.deltaTime;

				if (currentColor.a < 0) {
					currentColor.a = 0;
				}

				AvatarImage.color = currentColor;
			}
		}
	}
}
