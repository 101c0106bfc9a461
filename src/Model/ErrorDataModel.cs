/*
 * Keeps the error code and message meant for the error screen in PlayerPrefs, through a lazily
 * created singleton. Each setter calls PlayerPrefs.Save right after writing, so the value is
 * written to storage at once and not only when the app quits.
 */
using UnityEngine;

namespace Model
{
    /// <summary>
    /// エラー画面へ渡すエラー情報
    /// </summary>
    public class ErrorDataModel
    {
        private static ErrorDataModel _instance;

        public static ErrorDataModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ErrorDataModel();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Overwrites any code stored earlier under the same key.
        /// </summary>
        public void SetErrCode(int errCode)
        {
            PlayerPrefs.SetInt(Define.DataKey.ErrData.ErrorCode, errCode);
            PlayerPrefs.Save();
        }

        public void SetErrMsg(string errMsg)
        {
            PlayerPrefs.SetString(Define.DataKey.ErrData.ErrorMsg, errMsg);
            PlayerPrefs.Save();
        }
    }
}
