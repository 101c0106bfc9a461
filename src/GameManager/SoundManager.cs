/*
 * Loads audio clips by name from the BGM and SE resource folders, caches them, and plays them
 * through one persistent object that owns a looping BGM source and a pool of SE sources. Load
 * requests from LoadClip are added to one batch of async handles. Update moves the whole batch
 * into AudioTable once the helper reports done, and the play coroutines poll CheckIsReady until
 * their clip appears there. BGM playback keeps only the latest request in NextBGMName and fades
 * out a different current track first. SE playback tracks pending requests in SeDelayingDic and
 * NextSEName so StopSE can cancel effects that are still loading or delayed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Config;
using UnityEngine;

namespace GameManager
{
    public class SoundManager : MonoBehaviour
    {
        #region CONST

        /// <summary>
        /// 相対パス
        /// </summary>
        public static readonly string BGM_PATH = "Audio/BGM/";
        /// <summary>
        /// The prefix is joined to the bare clip name to form the resource path, e.g. "Audio/SE/" +
        /// "click" gives "Audio/SE/click", while AudioTable stores only the bare name.
        /// </summary>
        public static readonly string SE_PATH = "Audio/SE/";

        /// <summary>
        /// BGMのフェードアウトスピード（片方の項目で再生中のBGMのフェードアウトスピード）
        /// </summary>
        public const float BGM_FADE_OUT_SEC_HIGH = 0.9f;

        /// <summary>
        /// PlayBGM uses the HIGH value by default and FadeOutBGM uses the LOW value, each as the
        /// seconds needed to fade from volume 1 to 0.
        /// </summary>
        public const float BGM_FADE_OUT_SEC_LOW = 0.3f;

        /// <summary>
        /// SEのソースの数
        /// </summary>
        private const int SE_SOURCE_NUM = 10;

        #endregion

        #region SINGLETON

        /// <summary>
        /// Only the SoundManager on this object is ever returned by Instance, so a SoundManager
        /// added to any other object fails the check in Awake and removes itself.
        /// </summary>
        private static GameObject SingletonInstanceOwner;
        private static SoundManager SingletonInstance;

        /// <summary>
        /// シングルトン
        /// </summary>
        public static SoundManager Instance
            {
                get
                {
                    if (SingletonInstance == null)
                    {
                        if (SingletonInstanceOwner == null)
                        {
                            // The owner is stored before AddComponent runs, because AddComponent
                            // calls the new component's Awake at once and that Awake reads
                            // Instance; with the owner already set, the getter finds this same
                            // component and Awake sees itself.
                            SingletonInstanceOwner = new GameObject("SoundManagerOwner");
                            SingletonInstanceOwner.AddComponent<SoundManager>();
                        }
                        SingletonInstance = SingletonInstanceOwner.GetComponent<SoundManager>();
                    }
                    return SingletonInstance;
                }
            }

        #endregion

        #region PUBLIC

        /// <summary>
        /// 再生中のBGM名
        /// </summary>
        public string CurBGMName
        {
            get
            {
                // Set only when ExecPlayBGM starts a track; StopBGM and fades leave it unchanged,
                // so it can name a track that has stopped.
                return this._curBGMName;
            }
        }

        #endregion

        #region PRIVATE

        /// <summary>
        /// 再生中BGM名
        /// </summary>
        private string _curBGMName;

        /// <summary>
        /// 次に再生予定のBGM名
        /// </summary>
        private string NextBGMName;

        /// <summary>
        /// 次に再生予定のSE名
        /// </summary>
        private string NextSEName;

        /// <summary>
        /// シーンが切り替わる時にフェードアウトしなければならないBGMがあるか
        /// </summary>
        private bool IsFadeOut;

        /// <summary>
        /// True from a PlaySE request until its clip is assigned to a source, no source is free
        /// or it is stopped, so IsPlayingSE reports an effect still waiting on load or delay.
        /// </summary>
        private Dictionary<string, bool> SeDelayingDic;

        /// <summary>
        /// BGMのAudioSource
        /// </summary>
        private AudioSource BgmSource;

        /// <summary>
        /// SEのAudioSourceのリスト
        /// </summary>
        private List<AudioSource> SeSourceList;

        /// <summary>
        /// アプリコンフィグ
        /// </summary>
        private APPConfig APPConfig;

        /// <summary>
        /// 読み込んだ音源のリスト
        /// </summary>
        private Dictionary<string, AudioClip> AudioTable;

        /// <summary>
        /// 音源ローディングヘルパークラス
        /// </summary>
        private RMAsyncLoadHelper<string> AudioLoader;

        /// <summary>
        /// 非同期ロードが必要になったらTrue
        /// </summary>
        private bool IsLodingActive;

        /// <summary>
        /// Assigned here but never read; fades use the rate passed to each call
        /// instead.
        /// </summary>
        private float BgmFadeSpeedRate = BGM_FADE_OUT_SEC_HIGH;

        #endregion

        //☆==============☆==============☆==============☆==============☆==============☆==============☆

        #region PUBLIC_METHOD

        /// <summary>
        /// BGM非同期読み込み
        /// </summary>
        /// <param name="bgmName">読み込む音源の名前。ファイル名や登録したキー名と同じ。</param>
        /// <returns>読み込みを開始したらtrue、名前がnullならfalse.</returns>
        public bool LoadBGM(string bgmName)
            {
                // Returns true when the clip is already cached or already loading as well, and
                // false only for a null name.
                return this.LoadClip(bgmName, this.AudioTable, BGM_PATH);
            }

        /// <summary>
        /// SE非同期読み込み
        /// </summary>
        /// <param name="seName">読み込む音源の名前。ファイル名や登録したキー名と同じ。</param>
        public bool LoadSE(string seName)
            {
                // SE and BGM share AudioTable, keyed by bare name, so a clip loaded through either
                // folder is found by both play paths.
                return this.LoadClip(seName, this.AudioTable, SE_PATH);
            }

        /// <summary>
        /// すべてのロードが完了しているか
        /// </summary>
        public bool IsFinishLoad
            {
                // Becomes false when LoadClip starts a new handle and true again when
                // UpdateForLoadingStatus has moved the batch; Awake sets it true with nothing
                // pending.
                get;
                private set;
            }

        /// <summary>
        /// 指定音源がロードされているか調べる。
        /// ロード完了の確認に使う。
        /// </summary>
        /// <param name="clipName">読み込む音源の名前。ファイル名や登録したキー名と同じ。</param>
        /// <returns>ロード完了ならtrue.</returns>
        private bool CheckIsReady(string clipName)
            {
                // True only after Update has copied the finished batch into AudioTable, not as
                // soon as a single handle completes.
                return this.AudioTable.ContainsKey(clipName);
            }

        //☆==============☆==============☆

        /// <summary>
        /// 指定AudioClipをメモリから開放する
        /// </summary>
        /// <param name="clipName">音源名</param>
        public void UnLoad(string clipName)
            {
                // A null name logs an error, and a name that is not cached is ignored.
                this.UnLoadClip(clipName, this.AudioTable);
            }

        /// <summary>
        /// ロードされているすべてのAudioClipを開放する
        /// </summary>
        public void UnLoadAll()
            {
                Debug.Log("SoundManager.UnLoadAll");
                // Handles still in AudioLoader are left alone, so clips that are loading now are
                // added to AudioTable after this clear.
                foreach (var clip in this.AudioTable.Values)
                    {
                        Debug.Log("unload " + clip.name);
                        Resources.UnloadAsset(clip);
                    }
                // Cleared after the loop, since the dictionary cannot change while its Values are
                // being enumerated.
                this.AudioTable.Clear();
            }

        //☆==============☆==============☆

        /// <summary>
        /// SE再生
        /// </summary>
        /// <param name="seName">再生する音源の名前。ファイル名や登録したキー名と同じ。</param>
        /// <param name="loop">ループ再生するならtrue.デフォルトはfalse.</param>
        /// <param name="delay">[optional]再生を遅延させたい場合時間(秒)を指定.</param>
        public void PlaySE(string seName, bool loop = false, float delay = 0)
            {
                // すでに再生中だったらリターン
                if (this.IsPlayingSE(seName))
                    {
                        // IsPlayingSE is true while a request is pending or any source plays the
                        // clip, so a second PlaySE of the same name is ignored rather than
                        // stacked.
                        return;
                    }

                // Set before the coroutine starts so the key exists when DelayPlaySE reads it for
                // this non-one-shot request, and so IsPlayingSE reports the request at once.
                this.SeDelayingDic[seName] = true;
                // Only one pending name is kept for one-shot requests; a later request overwrites
                // it, and StopSE clears it for this name or all names. A PlaySE request stays
                // pending while its delaying flag is true.
                this.NextSEName = seName;
                // Time.time + delay fixes an absolute target; called at 10.0 with delay 0.5, it
                // plays at 10.5, or on the first frame after loading if loading ends later.
                this.StartCoroutine(this.DelayPlaySE(
                                        seName,
                                        Time.time + delay,
                                        false,
                                        loop));
            }

        public void PlayOneShotSE(string seName, float delay = 0)
        {
            // Skips the IsPlayingSE check and SeDelayingDic, so the same effect may overlap
            // itself, and the pending one-shot is visible only through NextSEName.
            this.NextSEName = seName;
            this.StartCoroutine(this.DelayPlaySE(
                seName,
                Time.time + delay,
                true,
                false));
        }

        //☆==============☆

        /// <summary>
        /// 遅延再生用のコルーチン
        /// </summary>
        /// <param name="seName">再生する音源の名前。ファイル名や登録したキー名と同じ。</param>
        /// <param name="invokeTime">再生時刻。</param>
        /// <param name="loop">ループ再生するならtrue.デフォルトはfalse.</param>
        private IEnumerator DelayPlaySE(string seName, float invokeTime, bool oneShot, bool loop)
            {
                // 未ロードだったらロード
                if (!this.CheckIsReady(seName) && !this.LoadSE(seName))
                    {
                        Debug.Log(seName + "という名前のSEがありません");
                        yield break;
                    }

                // ロードされるまで待つ
                while (!this.CheckIsReady(seName))
                    {
                        // Polls once per frame and moves on only when the name appears in
                        // AudioTable.
                        yield return null;
                    }

                // コルーチン開始時間とinvoketimeに開きがあるようだったら待つ
                while (Time.time < invokeTime)
                    {
                        // Waits only for the time that remains; if loading already took longer
                        // than the delay, the loop is skipped.
                        yield return new WaitForSeconds(invokeTime - Time.time);
                    }

                // まだ再生依頼が残ってるか確認　停止されたら依頼が消えるので、依頼が残っていないなら再生しない
                if (oneShot ? this.NextSEName == null : !this.SeDelayingDic[seName])
                    {
                        // A one-shot is cancelled only by a null NextSEName; StopSE clears it for
                        // all names or when it names the latest request, and stopping any other
                        // name leaves the field set.
                        yield break;
                    }

                // 再生していないSEソースを探してそのソースで再生する
                foreach (AudioSource seSource in this.SeSourceList)
                    {
                        // If all ten SE sources are busy nothing plays, and the request is
                        // dropped below.
                        if (!seSource.isPlaying)
                            {
                                // APPconfigの内容を反映
                                seSource.volume = this.APPConfig.SEVolume;

                                if (oneShot)
                                {
                                    // PlayOneShot leaves seSource.clip as it was, so name-based
                                    // StopSE, IsPlayingSE and ChangeVolumeSE match this source by
                                    // that earlier clip rather than by seName.
                                    seSource.PlayOneShot(AudioTable[seName]);
                                }
                                else
                                {
                                    this.SeDelayingDic[seName] = false;
                                    // Set on every non-one-shot play because pooled sources keep
                                    // the loop flag of the previous request.
                                    seSource.loop = loop;
                                    seSource.clip = this.AudioTable[seName];
                                    seSource.Play();
                                }
                                break;
                            }
                    }

                // 空いているソースがなくても再生依頼は終わり
                if (!oneShot)
                    {
                        // Runs whether or not a free source was found, so a dropped request no
                        // longer counts as playing.
                        this.SeDelayingDic[seName] = false;
                    }
            }

        //☆==============☆

        /// <summary>
        /// SEを止める
        /// </summary>
        /// <param name="seName">nullの場合、すべてのSEを停止する</param>
        public void StopSE(string seName = null)
        {
            // A null name selects every SE source and every pending request.
            bool stopAll = seName == null;

            // 再生しているSEを停止する
            foreach (AudioSource seSource in this.SeSourceList)
                {
                    if (seSource.isPlaying)
                        {
                            // A source playing only via PlayOneShot has a null clip and matches
                            // only when all SE stop.
                            if (stopAll || seSource.clip != null && seSource.clip.name == seName)
                                {
                                    if (seSource.clip != null)
                                    {
                                        this.SeDelayingDic[seSource.clip.name] = false;
                                    }
                                    // Stop ends looping playback too; the clip stays assigned, so
                                    // later name checks still see it.
                                    seSource.Stop();
                                }
                        }
                }

            // 再生待ちのものもClear.
            if (this.NextSEName == seName || stopAll)
                {
                    // A one-shot still waiting for its load or delay reads null here and is
                    // dropped.
                    this.NextSEName = null;
                }
            // Iterates over a copy of the keys, because assigning to the dictionary while
            // enumerating its own Keys would invalidate the enumerator.
            foreach (string delayingName in new List<string>(this.SeDelayingDic.Keys))
                {
                    if (stopAll || delayingName == seName)
                        {
                            // A false flag makes any waiting DelayPlaySE for this name exit at its
                            // pending-request check instead of playing.
                            this.SeDelayingDic[delayingName] = false;
                        }
                }
        }


        /// <summary>
        /// SEが再生中かどうかを返す
        /// </summary>
        /// <param name="seName">指定したSEが再生中ならtrue、さもなくばfalse.null指定で再生中のSEがあるかどうかが返る.</param>
        public bool IsPlayingSE(string seName = null)
            {
                // A null name asks whether anything at all is pending or playing.
                bool checkAll = seName == null;

                if (checkAll)
                    {
                        // Pending flags are checked first, so a request still loading or delayed
                        // counts as playing.
                        foreach (var isDelaying in this.SeDelayingDic.Values)
                            {
                                if (isDelaying)
                                    {
                                        return true;
                                    }
                            }
                    }
                else if (this.SeDelayingDic.ContainsKey(seName) && this.SeDelayingDic[seName])
                    {
                        return true;
                    }

                //ソースの再生確認
                foreach (AudioSource seSource in this.SeSourceList)
                    {
                        if (seSource.isPlaying)
                            {
                                // With a null name any playing source counts, one-shot sources
                                // included.
                                if (checkAll || seSource.clip != null && seSource.clip.name == seName)
                                    {
                                        return true;
                                    }
                            }
                    }
                return false;
            }

        //☆==============☆==============☆==============☆==============☆==============☆=

        /// <summary>
        /// BGM再生
        /// </summary>
        /// <param name="bgmName">再生したいBGMの名前。</param>
        /// <param name="fadeOutSec">[optional]再生中BGMのフェードアウトスピード</param>
        public void PlayBGM(string bgmName, float fadeOutSec = BGM_FADE_OUT_SEC_HIGH)
            {
                // Each call starts its own coroutine; when calls overlap, NextBGMName decides
                // which one actually plays.
                this.StartCoroutine(this.ExecPlayBGM(bgmName, fadeOutSec));
            }

        /// <summary>
        /// PlayBGM 用コルーチン
        /// </summary>
        /// <param name="bgmName">再生したいBGMの名前。</param>
        /// <param name="fadeSpeedRate">再生中BGMのフェードアウトスピード</param>
        private IEnumerator ExecPlayBGM(string bgmName, float fadeSpeedRate)
            {
                // 未ロードだったら読みこみ
                if (!this.CheckIsReady(bgmName) && !this.LoadBGM(bgmName))
                    {
                        Debug.Log(bgmName + "という名前のBGMがありません");
                        yield break;
                    }

                // 再生依頼
                this.NextBGMName = bgmName;

                // Example: PlayBGM("A") then PlayBGM("B") before A loads sets NextBGMName to "B",
                // so A's coroutine reaches the check below and plays nothing.
                while (!this.CheckIsReady(bgmName))
                    {
                        yield return null;
                    }

                // 再生中の音源があり、依頼された曲と再生中の曲が違うなら
                if (this.BgmSource.clip != null && this.BgmSource.clip.name != bgmName)
                    {
                        // フェードアウト
                        yield return this.StartCoroutine(this.ExecFadeOutBGM(fadeSpeedRate));
                    }

                // フェードアウト中だったら待つ
                while (this.IsFadeOut)
                    {
                        // A fade already running makes ExecFadeOutBGM return at once, so this loop
                        // waits for that fade to finish stopping the source and restoring the
                        // volume.
                        yield return null;
                    }

                // If the requested clip is the current one, the fade was skipped and Play is
                // called again on the same clip; comparing names works because
                // UpdateForLoadingStatus renames each clip to its key.
                if (this.NextBGMName == bgmName)
                    {
                        // BGM再生
                        this.BgmSource.clip = this.AudioTable[bgmName];
                        // BgmSource.loop was set in Awake, so the track repeats.
                        this.BgmSource.Play();
                        // CurBGMName changes only here.
                        this._curBGMName = bgmName;

                        // 再生依頼を消す
                        this.NextBGMName = null;
                    }
            }

        //☆==============☆==============☆==============☆==============☆==============☆=

        /// <summary>
        /// BGMのフェードアウト処理
        /// </summary>
        /// <param name="fadeOutSec">fadeOutSec：BGMのフェードアウトスピード設定（値が大きいほど遅い）</param>
        public void FadeOutBGM(float fadeOutSec = BGM_FADE_OUT_SEC_LOW)
            {
                // The clip and CurBGMName stay set after the fade; only playback stops.
                this.StartCoroutine(this.ExecFadeOutBGM(fadeOutSec));
            }

        /// <summary>
        /// フェードアウトさせるコルーチン処理
        /// </summary>
        /// <param name="fadeSpeedRate">BGMのフェードアウトスピード設定（値が大きいほど遅い）</param>
        private IEnumerator ExecFadeOutBGM(float fadeSpeedRate)
            {
                // フェードアウト中、再生中でないならリターン
                if (this.IsFadeOut || !this.BgmSource.isPlaying || this.BgmSource.clip == null)
                    {
                        // Skipping while IsFadeOut is set keeps two coroutines from lowering the
                        // volume together; a paused source reports isPlaying as false and is
                        // skipped as well.
                        yield break;
                    }

                // フェードアウトフラグを立てる
                this.IsFadeOut = true;

                // 徐々に音量を落とす
                while (this.BgmSource.volume > 0)
                    {
                        // The volume drops by 1/fadeSpeedRate per second; with 0.9 and volume 1 at
                        // 60 fps, each frame subtracts about 0.0185 and the loop ends after about
                        // 54 frames, roughly 0.9 s.
                        this.BgmSource.volume -= Time.deltaTime / fadeSpeedRate;

                        yield return null;
                    }
                this.BgmSource.Stop();
                // Restores the config volume rather than the volume before the fade, so a value
                // set through ChangeVolumeBGM is replaced here.
                this.BgmSource.volume = this.APPConfig.BGMVolume;
                // Cleared last, so waiting ExecPlayBGM loops resume only after the stop and the
                // volume reset.
                this.IsFadeOut = false;
            }

        //☆==============☆==============☆

        /// <summary>
        /// BGM停止
        /// </summary>
        public void StopBGM()
            {
                // Clears neither the clip, CurBGMName nor NextBGMName, so a PlayBGM still waiting
                // on its load starts afterwards.
                this.BgmSource.Stop();
            }

        /// <summary>
        /// BGM再生中か
        /// </summary>
        public bool IsPlayingBGM
            {
                // Also false while paused.
                get { return this.BgmSource.isPlaying; }
            }

        //☆==============☆==============☆

        /// <summary>
        /// BGM一時停止
        /// </summary>
        public void PauseBGM()
            {
                // Keeps the playback position, which ResumeBGM continues from.
                this.BgmSource.Pause();
            }

        /// <summary>
        /// BGM再開
        /// </summary>
        public void ResumeBGM()
            {
                this.BgmSource.UnPause();
            }

        //☆==============☆==============☆==============☆==============☆==============☆=

        #region UNITY_SUPERTYPE_CALLBACK

        /// <summary>
        /// 初期化
        /// </summary>
        private void Awake()
            {
                Debug.Log("SoundManager.Awake");

                // 重複していたら自分を消去
                if (this != Instance)
                    {
                        // Destroy(this) removes only this component and leaves its GameObject.
                        Destroy(this);
                        return;
                    }

                // シーン切り替えでも残す
                DontDestroyOnLoad(this.gameObject);

                // 自身に、必要な AudioListener を登録
                this.gameObject.AddComponent<AudioListener>();

                // AudioSource を登録
                const int SOURCE_LENGTH = SE_SOURCE_NUM + 2 /* One is for BGM, and other one is for "MasterReportSoundPlayer" */;
                // With SE_SOURCE_NUM at 10 this adds 12 sources.
                for (int i = 0; i < SOURCE_LENGTH; i++)
                {
                    this.gameObject.AddComponent<AudioSource>();
                }

                // Volumes are read from this config when sources are set up, again for SE on each
                // play, and for BGM after each fade.
                this.APPConfig = Config.APPConfig.Instance;

                // 追加済みのソースを取得
                AudioSource[] sourceList = this.GetComponents<AudioSource>();

                // BGM用ソースの初期化
                this.SeSourceList = new List<AudioSource>();
                // Index 0 becomes the looping BGM source and every later index, 11 here, goes into
                // SeSourceList.
                for (int i = 0; i < sourceList.Length; i++)
                    {
                        // 自動再生OFF
                        sourceList[i].playOnAwake = false;

                        // 最初の要素にはBGM用ソースを
                        if (i == 0)
                            {
                                sourceList[i].loop = true;
                                this.BgmSource = sourceList[i];
                                this.BgmSource.volume = this.APPConfig.BGMVolume;
                            }
                        else
                            {
                                // 残りの要素にはSE用ソースを
                                this.SeSourceList.Add(sourceList[i]);
                                sourceList[i].volume = this.APPConfig.SEVolume;

                            }
                    }

                // Hashを初期化
                this.AudioTable = new Dictionary<string, AudioClip>();
                // One key is added per distinct SE name requested through PlaySE, and no code here
                // removes keys.
                this.SeDelayingDic = new Dictionary<string, bool>();

                this.IsLodingActive = false;
                // Nothing is pending yet, so loading counts as finished.
                this.IsFinishLoad = true;

                // ローダーのインスタンス化
                this.AudioLoader = new RMAsyncLoadHelper<string>();
            }

        /// <summary>
        /// 毎フレーム処理
        /// </summary>
        private void Update()
            {
                // ロード管理チェック
                this.UpdateForLoadingStatus();
            }

        #endregion
        //☆==============☆==============☆

        #region 音源マネージャー処理

        /// <summary>
        /// 音源のLoad処理
        /// </summary>
        /// <param name="clipName">音源の名前。</param>
        /// <param name="dic">音源</param>
        /// <param name="path">相対パス</param>
        private bool LoadClip(string clipName, Dictionary<string, AudioClip> dic, string path)
        {
            // 音源の名前がNullだったらエラー
            if (clipName == null)
            {
                Debug.LogError("load target is null.");
                // The only case in which LoadClip returns false.
                return false;
            }

            // 登録済みの音源なら読み直さない
            if (!dic.ContainsKey(clipName))
                {
                    // ロード中リストに未登録のものだったら登録する
                    if (!this.AudioLoader.ContainsKey(clipName))
                        {
                            // The folder prefix is used only to build this path; the loader and
                            // AudioTable keys use the bare name.
                            string loadName = path + clipName;
                            Debug.Log("load " + loadName);

                            // 非同期読み込み開始
                            RMAsyncHandler<AudioClip> loader
                                = ResourceManager.Instance.LoadAssetAsync<AudioClip>(loadName, false);

                            // ローダーを登録
                            this.AudioLoader.Add(clipName, loader);

                            // Raising the flag makes Update start polling the batch.
                            this.IsLodingActive = true;
                            this.IsFinishLoad = false;
                        }
                }
            // Also true when the clip is already cached or a handle for it already exists.
            return true;
        }

        /// <summary>
        /// ロードしたすべての登録
        /// </summary>
        private void UpdateForLoadingStatus()
            {
                if (!this.IsLodingActive)
                    {
                        // No batch is pending, so the loader is not checked.
                        return;
                    }

                // ロード終了していたら
                if (this.AudioLoader.IsDone)
                    {
                        // ハッシュに登録して終了
                        foreach (var keyName in this.AudioLoader.Keys)
                            {
                                // Each key has its own try, so one failed asset does not stop the
                                // rest; a failed key is still cleared from the loader and never
                                // reaches AudioTable.
                                try
                                    {
                                        // 名前をKeynameとして登録
                                        AudioClip audioClip = this.AudioLoader.Get<AudioClip>(keyName).GetAsset();
                                        // Renaming makes clip.name equal to the key, which the BGM
                                        // and SE methods compare against.
                                        audioClip.name = keyName;

                                        // The indexer overwrites any clip already stored under the
                                        // same key.
                                        this.AudioTable[keyName] = audioClip;
                                    }
                                catch (Exception exception)
                                    {
                                        Debug.LogError("UpdateForLoadingStatus error: " + exception.Message);
                                        Debug.LogError("clip name is " + keyName);
                                    }
                            }
                        // ロード用ヘルパークラスの破棄
                        this.AudioLoader.Clear();
                        this.IsLodingActive = false;
                        // Both flags are reset together, so the next LoadClip starts a new batch.
                        this.IsFinishLoad = true;
                    }
            }

        /// <summary>
        /// 音源のアンロード
        /// </summary>
        /// <param name="clipName">音源名</param>
        /// <param name="dic">Hash</param>
        private void UnLoadClip(string clipName, Dictionary<string, AudioClip> dic)
            {
                // 名無し無ければ警告して終了
                if (clipName == null)
                    {
                        // A null name would make the dictionary lookup below fail, so it is
                        // rejected first.
                        Debug.LogError("unload target null.");
                        return;
                    }

                // 登録されているかHashで判定して外す
                if (dic.ContainsKey(clipName))
                    {
                        Debug.Log("unload " + clipName);
                        // 音源を破棄
                        AudioClip clip = dic[clipName];
                        // The asset is released before its entry is removed from the table.
                        Resources.UnloadAsset(clip);
                        dic.Remove(clipName);
                    }
            }

        #endregion

        #region ボリューム調節

        /// <summary>
        /// 音源のボリュームを調整する
        /// </summary>
        /// <param name="volume">音量</param>
        public void ChangeVolumeBGM(float volume)
            {
                // Lasts until the next fade, which resets the volume to APPConfig.BGMVolume.
                this.BgmSource.volume = volume;
            }

        /// <summary>
        /// SEのソースを走査して指定した名前の音源のボリュームを調整する
        /// </summary>
        /// <param name="volume">音量</param>
        /// <param name="seName">nullの場合 全てのSEのボリュームを変更する</param>
        public void ChangeVolumeSE(float volume, string seName = null)
            {
                bool isChangeAllVolume = seName == null;

                // Loop through Source array and set volume
                foreach (AudioSource source in this.SeSourceList)
                    {
                        // A source keeps its clip after it stops, so idle sources holding that
                        // clip change too, although DelayPlaySE sets volume from APPConfig again
                        // on each play.
                        if (isChangeAllVolume || source.clip != null && source.clip.name == seName)
                            {
                                source.volume = volume;
                            }
                    }
            }

        #endregion

        #region その他の音管理処理

        /// <summary>
        /// SE,BGM両方一時停止
        /// </summary>
        public void PauseAll()
            {
                // GetComponents includes every AudioSource on the object, all 12 from Awake, so
                // both the BGM source and the SE sources pause.
                AudioSource[] soundSources = this.GetComponents<AudioSource>();

                foreach (AudioSource source in soundSources)
                    {
                        source.Pause();
                    }
            }

        /// <summary>
        /// SE,BGM両方再開
        /// </summary>
        public void ResumeAll()
            {
                AudioSource[] soundSources = this.GetComponents<AudioSource>();

                foreach (AudioSource source in soundSources)
                    {
                        // Sources paused on their own, such as through PauseBGM, are resumed as
                        // well.
                        source.UnPause();
                    }
            }

        #endregion

        #endregion
    }
}
