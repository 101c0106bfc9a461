/*
 * Holds the login response and answers questions about it: tutorial state, whether an app update
 * is offered or forced, and which page to open next. SaveUserAuthInfoAtPlayerPrefs hands the
 * response's hash code to UserDataModel only when no user is stored yet. AuthInfo must be set
 * before any method that reads it.
 */
using UnityEngine;
using API;
using GameManager;
using SceneController;
using Define;
using ResponceData;

namespace Model
{
    public class UserLoginModel : BaseDataModel
    {
        private AuthInfo _authInfo;

        private long _passintTime;

        private string _appVersionStatus;

        private bool _isLoginFailure;

        private static readonly string OptionalUpdated = "updated";

        private static readonly string ForceUpdated = "force_updated";

        public AuthInfo AuthInfo
        {
            set
            {
                this._authInfo = value;
            }
        }

        public long PassingTime
        {
            get
            {
                return this._passintTime;
            }
            set
            {
                this._passintTime = value;
            }
        }

        public string AppVersionStatus
        {
            set
            {
                this._appVersionStatus = value;
            }
        }

        public bool IsLoginFailure
        {
            get
            {
                return this._isLoginFailure;
            }
            set
            {
                this._isLoginFailure = value;
            }
        }

        /// <summary>
        /// Only the value 1 counts as being in the tutorial.
        /// </summary>
        public bool OnTutorial()
        {
            return this._authInfo.on_tutorial == 1;
        }

        /// <summary>
        /// The status is compared with "updated" and "force_updated" exactly; null or any other
        /// string means no update.
        /// </summary>
        public bool HasAppUpdate()
        {
            return this.IsOptionalUpdate() || this.IsForceUpdate();
        }

        public bool IsOptionalUpdate()
        {
            return this._appVersionStatus == UserLoginModel.OptionalUpdated;
        }

        public bool IsForceUpdate()
        {
            return this._appVersionStatus == UserLoginModel.ForceUpdated;
        }

        public void SaveUserAuthInfoAtPlayerPrefs()
        {
            UserDataModel userDataModel = GameManager.DataModelManager.Instance.UserDataModel;
            // An existing stored user is never overwritten by a login response.
            if (userDataModel.HasData())
            {
                return;
            }
            userDataModel.DecryptAndSetUserAuthInfo(this._authInfo.hash_code);
        }

        public string GetNextPageURL()
        {
            // With no next page, the top page URL is both returned and stored in
            // WebviewManager.NextPageURL; the other branch returns its URL without storing it.
            if (this._authInfo.next_page == null)
            {
                string text = Define.Server.Info.Domain + "/" + Define.Server.Info.TopPageFileName;
                GameManager.WebviewManager.Instance.NextPageURL = text;
                return text;
            }
            return string.Concat(new string[]
            {
                Define.Server.Info.Domain,
                "/",
                this._authInfo.next_page,
                "?hash_code=",
                API.BaseAPI.EncryptUserHash()
            });
        }
    }
}
