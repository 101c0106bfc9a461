/*
 * Keeps the player's user code and password in memory and stores them encrypted in PlayerPrefs.
 * Each setter persists its value immediately. The constructor loads the stored pair. A missing
 * pair leaves the NoUserCode sentinel, which HasData tests. A second source is an encrypted file
 * under external storage, written by UserAccountModel. LoadInfoFromExternalDirectory fills the
 * fields and the device hash from that file but does not write them back to PlayerPrefs.
 */
using UnityEngine;
using API;
using GameManager;
using SceneController;
using Define;
using System;
using Utils;
using System.Text;

namespace Model
{
    public class UserDataModel : BaseDataModel
    {
        private string _userCode;

        private string _passWd;

        /// <summary>
        /// The middle part of the three-part key shared with UserAccountModel.CreateSaveInfo and
        /// LoadInfoFromString.
        /// </summary>
        public static readonly string MCRYPT_KEY;

        /// <summary>
        /// "-1" marks "no stored user"; it is both the PlayerPrefs default and the in-memory value
        /// HasData compares against.
        /// </summary>
        public static readonly string NoUserCode;

        public string UserCode
        {
            get
            {
                return this._userCode;
            }
        }

        public string PassWd
        {
            get
            {
                return this._passWd;
            }
        }

        public bool IsLoadFromExternalData { get; private set; }

        static UserDataModel()
        {
            UserDataModel.MCRYPT_KEY = "VVVVVVVV";
            UserDataModel.NoUserCode = "-1";
        }

        public UserDataModel()
        {
            // Loading in the constructor means the object reflects PlayerPrefs as soon as it
            // exists.
            this.LoadData();
        }

        public bool HasData()
        {
            return this._userCode != UserDataModel.NoUserCode;
        }

        public void DeleteSaveData()
        {
            // Reloading right after the key deletion resets the fields to the sentinel and an
            // empty password, so HasData returns false at once; the external file is removed as
            // well.
            PlayerPrefs.DeleteKey(Define.DataKey.UserData.UserCodeKey);
            PlayerPrefs.DeleteKey(Define.DataKey.UserData.PassWdKey);
            this.LoadData();
            string path = Utils.DeviceInfoUtil.FindExternalStorageDirectory() + Define.Path.UserInfoSave.AuthInfoSavePathPrefix;
            Utils.IO.DeleteFile(path, Define.Path.UserInfoSave.AuthInfoFileName);
        }

        private void LoadData()
        {
            string encryptedUserCode = PlayerPrefs.GetString(Define.DataKey.UserData.UserCodeKey, UserDataModel.NoUserCode);
            string encryptedPassWd = PlayerPrefs.GetString(Define.DataKey.UserData.PassWdKey, string.Empty);
            // If either stored value is missing, both fields are reset, so a user code is never
            // kept without its password.
            if (encryptedUserCode == UserDataModel.NoUserCode || encryptedPassWd == string.Empty)
            {
                this._userCode = UserDataModel.NoUserCode;
                this._passWd = string.Empty;
                return;
            }
            this._userCode = Utils.StringUtil.Base64DecryptString(encryptedUserCode, Define.String.UserHashCode.MCRYPT_KEY + Utils.StringUtil.MCRYPT_KEY + API.BaseAPI.MCRYPT_KEY);
            this._passWd = Utils.StringUtil.Base64DecryptString(encryptedPassWd, Define.String.UserHashCode.MCRYPT_KEY + Utils.StringUtil.MCRYPT_KEY + API.BaseAPI.MCRYPT_KEY);
        }

        public void DecryptAndSetUserAuthInfo(string hashCode)
        {
            string text = Utils.StringUtil.Base64DecryptString(hashCode, Define.String.UserHashCode.MCRYPT_KEY + Utils.StringUtil.MCRYPT_KEY + API.BaseAPI.MCRYPT_KEY);
            // Empty parts are dropped; fewer than two remaining parts throws an index error here,
            // before anything is stored.
            string[] array = text.Split(new string[]
            {
                Define.String.UserHashCode.Separator
            }, StringSplitOptions.RemoveEmptyEntries);
            // Part 0 is the user code and part 1 the password; each setter writes PlayerPrefs at
            // once.
            this.EncryptAndSetUserCode(array[0]);
            this.EncryptAndSetPassWd(array[1]);
        }

        /// <summary>
        /// Each setter updates the field and saves the encrypted value to PlayerPrefs at once.
        /// </summary>
        public void EncryptAndSetUserCode(string userCode)
        {
            this._userCode = userCode;
            string value = Utils.StringUtil.Base64EncryptString(userCode, Define.String.UserHashCode.MCRYPT_KEY + Utils.StringUtil.MCRYPT_KEY + API.BaseAPI.MCRYPT_KEY);
            PlayerPrefs.SetString(Define.DataKey.UserData.UserCodeKey, value);
            PlayerPrefs.Save();
        }

        public void EncryptAndSetPassWd(string passWd)
        {
            this._passWd = passWd;
            string value = Utils.StringUtil.Base64EncryptString(passWd, Define.String.UserHashCode.MCRYPT_KEY + Utils.StringUtil.MCRYPT_KEY + API.BaseAPI.MCRYPT_KEY);
            PlayerPrefs.SetString(Define.DataKey.UserData.PassWdKey, value);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Returns false when the file read gives null; otherwise the result comes from
        /// LoadInfoFromString.
        /// </summary>
        public bool LoadInfoFromExternalDirectory()
        {
            string path = Utils.DeviceInfoUtil.FindExternalStorageDirectory() + Define.Path.UserInfoSave.AuthInfoSavePathPrefix;
            byte[] array = Utils.IO.ReadBytesAtFile(path, Define.Path.UserInfoSave.AuthInfoFileName);
            if (array == null)
            {
                return false;
            }
            string encryptedParam = System.Text.Encoding.UTF8.GetString(array);
            return this.LoadInfoFromString(encryptedParam);
        }

        /// <summary>
        /// Any exception, such as a failed decrypt or fewer than three parts, is caught, logged and
        /// returned as false.
        /// </summary>
        private bool LoadInfoFromString(string encryptedParam)
        {
            bool result;
            try
            {
                string text = Utils.StringUtil.Base64DecryptString(encryptedParam, Define.String.ExternalInfoCode.MCRYPT_KEY + UserDataModel.MCRYPT_KEY + SceneController.LoadSceneController.MCRYPT_KEY);
                string[] array = text.Split(new string[]
                {
                    Define.String.ExternalInfoCode.Separator
                }, StringSplitOptions.RemoveEmptyEntries);
                // Index 2 is read first, so a short array throws before user code or password
                // change, leaving them as they were.
                Utils.DeviceInfoUtil.Instance.SetDeviceHash(array[2]);
                this._userCode = array[0];
                this._passWd = array[1];
                // Set only on a successful parse; nothing here clears it again.
                this.IsLoadFromExternalData = true;
                result = true;
            }
            catch (System.Exception ex)
            {
                Debug.Log("separate filure:" + ex.Message);
                result = false;
            }
            return result;
        }
    }
}
