/*
 * Holds the app's audio and video mute flags and volume levels, backed by Unity PlayerPrefs. The
 * single instance is built on the first read of Instance, and its constructor reads every stored
 * value once; after that, reads come from fields. Each setter writes the new value to PlayerPrefs
 * and then to its field, so the cached copy and storage stay in step. The public volume getters
 * fold in the mute flags, returning 0 while muted but keeping the stored level so unmuting
 * restores it.
 */
using Define;
using UnityEngine;

namespace Config
{
	public class APPConfig
	{
		public bool IsSEMute          { get; private set; }
		public bool IsBGMMute         { get; private set; }
		public bool IsVidMute         { get; private set; }
		public bool IsVoiceMute       { get; private set; }
		public float SEVolume         { get { return (IsSEMute) ? 0.0f : SEVolumeValue; } }
		public float BGMVolume        { get { return (IsBGMMute) ? 0.0f : BGMVolumeValue; } }
		public float VoiceVolume      { get { return (IsVoiceMute) ? 0.0f : VoiceVolumeValue; } }
		/// <summary>
		/// Boot voice counts as muted when its own flag or the general voice mute is set, but
		/// SetIsBootVoiceMute stores only its own flag.
		/// </summary>
		public bool IsBootVoiceMute   { get { return IsBootVoiceMuteFlag || IsVoiceMute; } }
		private const float BGM_VOLUME_DEFULT = 1.0f;
		private const float SE_VOLUME_DEFULT = 1.0f;
		private const float VOICE_VOLUME_DEFULT = 1.0f;

		private static APPConfig _instance;
		public static APPConfig Instance {
			get {
				if (_instance == null)
				{
					_instance = new APPConfig();
				}
				return _instance;
			}
		}

		private float SEVolumeValue;
		private float BGMVolumeValue;
		private float VoiceVolumeValue;
		private bool IsBootVoiceMuteFlag;

		private APPConfig()
		{
			Debug.Log("create APPConfig instance");
			LoadData();
		}

		private void LoadData()
		{
			// A missing key reads as 0, and any stored value other than 1 reads as false, so every
			// mute flag defaults to off.
			IsSEMute           = (PlayerPrefs.GetInt(Define.DataKey.Config.IsSEMuteKey) == 1) ? true : false;
			IsBGMMute          = (PlayerPrefs.GetInt(Define.DataKey.Config.IsBGMMuteKey) == 1) ? true : false;
			IsVidMute          = (PlayerPrefs.GetInt(Define.DataKey.Config.IsVidMuteKey) == 1) ? true : false;
			IsVoiceMute        = (PlayerPrefs.GetInt(Define.DataKey.Config.IsVoiceMuteKey) == 1) ? true : false;
			IsBootVoiceMuteFlag = (PlayerPrefs.GetInt(Define.DataKey.Config.IsBootVoiceMuteKey) == 1) ? true : false;
			// Volumes fall back to 1.0 when no value has been stored.
			SEVolumeValue      = PlayerPrefs.GetFloat(Define.DataKey.Config.SeVolumeKey, SE_VOLUME_DEFULT);
			BGMVolumeValue     = PlayerPrefs.GetFloat(Define.DataKey.Config.BgmVolumeKey, BGM_VOLUME_DEFULT);
			VoiceVolumeValue   = PlayerPrefs.GetFloat(Define.DataKey.Config.VoiceVolumeKey, VOICE_VOLUME_DEFULT);
		}

		public void SetIsSEMute(bool isMute)
		{
			int mute = (isMute) ? 1 : 0;
			PlayerPrefs.SetInt(Define.DataKey.Config.IsSEMuteKey, mute);
			IsSEMute = isMute;
		}

		public void SetIsBGMMute(bool isMute)
		{
			int mute = (isMute) ? 1 : 0;
			PlayerPrefs.SetInt(Define.DataKey.Config.IsBGMMuteKey, mute);
			IsBGMMute = isMute;
		}

		public void SetIsVidMute(bool isMute)
		{
			int mute = (isMute) ? 1 : 0;
			PlayerPrefs.SetInt(Define.DataKey.Config.IsVidMuteKey, mute);
			IsVidMute = isMute;
		}

		public void SetIsVoiceMute(bool isMute)
		{
			int mute = (isMute) ? 1 : 0;
			PlayerPrefs.SetInt(Define.DataKey.Config.IsVoiceMuteKey, mute);
			IsVoiceMute = isMute;
		}

		public void SetIsBootVoiceMute(bool isMute)
		{
			int mute = (isMute) ? 1 : 0;
			PlayerPrefs.SetInt(Define.DataKey.Config.IsBootVoiceMuteKey, mute);
			IsBootVoiceMuteFlag = isMute;
		}

		public void SetSEVolume(float volume)
		{
			// The level is clamped to 0..1 before storing, so 1.5 becomes 1 and -0.2 becomes 0.
			float setParam = Mathf.Clamp01(volume);
			PlayerPrefs.SetFloat(Define.DataKey.Config.SeVolumeKey, setParam);
			SEVolumeValue = setParam;
		}

		public void SetBGMVolume(float volume)
		{
			float setParam = Mathf.Clamp01(volume);
			PlayerPrefs.SetFloat(Define.DataKey.Config.BgmVolumeKey, setParam);
			BGMVolumeValue = setParam;
		}

		public void SetVoiceVolume(float volume)
		{
			float setParam = Mathf.Clamp01(volume);
			PlayerPrefs.SetFloat(Define.DataKey.Config.VoiceVolumeKey, setParam);
			VoiceVolumeValue = setParam;
		}
	}
}
