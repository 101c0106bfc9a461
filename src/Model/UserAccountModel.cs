/*
 * Holds account recovery state and turns it into stored credentials, error text and a follow-up
 * URL. Callers fill the write-only properties from a server response. CompareAuthHashCode checks
 * the received hash code against its auth hash. SaveUserAuthInfo then stores the credentials
 * twice: in UserDataModel's PlayerPrefs storage and in an encrypted file under external storage
 * that UserDataModel.LoadInfoFromExternalDirectory reads back.
 */
using UnityEngine;
using API;
using GameManager;
using SceneController;
using Define;
using System.Text;

namespace Model
{
    public class UserAccountModel : BaseDataModel
    {
        private string _authHashCode;
        private string _hashCode;
        private string _nextPage;
        private string _deviceHash;
        private API.APIErrorStatus _apiErrorStatus;

        public UserAccountModel()
        {
        }

        public string AuthHashCode
        {
            set
            {
                this._authHashCode = value;
            }
        }

        public string HashCode
        {
            set
            {
                this._hashCode = value;
            }
        }

        public string NextPage
        {
            get
            {
                return this._nextPage;
            }
            set
            {
                this._nextPage = value;
            }
        }

        public string DeviceHash
        {
            set
            {
                this._deviceHash = value;
            }
        }

        public API.APIErrorStatus APIErrorStatus
        {
            set
            {
                this._apiErrorStatus = value;
            }
        }

        /// <summary>
        /// True only when the stored auth hash equals BaseAPI.ConvSHA1 of the hash code; both
        /// properties must be set first.
        /// </summary>
        public bool CompareAuthHashCode()
        {
            return this._authHashCode == API.BaseAPI.ConvSHA1(this._hashCode);
        }

        public string GetErrorMsg()
        {
            // Only DeviceLock gets its own message, formatted with the support URL; every other
            // status gives the generic reauthorize failure text.
            if (this._apiErrorStatus == API.APIErrorStatus.DeviceLock)
            {
                return string.Format(Define.Dialog.Message.LockDevice, Define.ExternalServer.Support.URL);
            }
            return Define.Dialog.Message.UserReauthorizeFailure;
        }

        /// <summary>
        /// The decrypt call must come first, because it fills UserCode and PassWd, which are read
        /// back on the next line for the external file.
        /// </summary>
        public void SaveUserAuthInfo()
        {
            UserDataModel userDataModel = GameManager.DataModelManager.Instance.UserDataModel;
            userDataModel.DecryptAndSetUserAuthInfo(this._hashCode);
            UserAccountModel.SaveInfoAtExternalDirectory(userDataModel.UserCode, userDataModel.PassWd, this._deviceHash);
        }

        private static void SaveInfoAtExternalDirectory(string userCode, string passWord, string deviceHash)
        {
            string saveInfo = UserAccountModel.CreateSaveInfo(userCode, passWord, deviceHash);
            string path = Utils.DeviceInfoUtil.FindExternalStorageDirectory() + Define.Path.UserInfoSave.AuthInfoSavePathPrefix;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(saveInfo);
            Utils.IO.WriteBytesAtFile(bytes, path, Define.Path.UserInfoSave.AuthInfoFileName);
        }

        /// <summary>
        /// Field order is user code, password, device hash; UserDataModel.LoadInfoFromString splits
        /// on the same separator, reads indices 0, 1 and 2, and decrypts with the same three-part
        /// key, so all of these must change together.
        /// </summary>
        private static string CreateSaveInfo(string userCode, string passWord, string deviceHash)
        {
            string separator = Define.String.ExternalInfoCode.Separator;
            string s = userCode + separator + passWord + separator + deviceHash;
            return Utils.StringUtil.Base64EncryptString(s, Define.String.ExternalInfoCode.MCRYPT_KEY + UserDataModel.MCRYPT_KEY + SceneController.LoadSceneController.MCRYPT_KEY);
        }

        /// <summary>
        /// With NextPage null, string.Concat treats it as empty, giving the domain, a slash and
        /// then the hash_code query.
        /// </summary>
        public string CreateNextPageUrl()
        {
            string text = Define.Server.Info.Domain + "/";
            return string.Concat(new string[]
            {
                text,
                this._nextPage,
                "?hash_code=",
                API.BaseAPI.EncryptUserHash()
            });
        }
    }
}
