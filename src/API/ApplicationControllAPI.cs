/*
 * Wraps the app-level server calls: fetching menus, logging in, registering a user and
 * reauthorizing one. Each method builds a request path and body and hands them to the GetMessage
 * or PostMessage coroutine from BaseAPI. The response callback maps the JSON text into a fresh
 * model and sets IsParseFailure instead of letting a parse exception escape. Login and the two
 * account calls sign their parameters with a SHA-1 digest the server can rebuild. Login may divert
 * into an update dialog that decides whether the caller's success callback runs at all.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using LitJson;

namespace API
{
    public class ApplicationControllAPI : BaseAPI
    {
        public ApplicationControllAPI()
        {

        }

        /// <summary>
        /// Returns a coroutine the caller must run. Because it yields on GetMessage, it finishes
        /// only after that request's callbacks have run. The hash_code query value is rebuilt on
        /// every call because it embeds the current time. The model is stored in DataModelManager
        /// and passed to successAct even when parsing fails, so callers must check IsParseFailure.
        /// </summary>
        public IEnumerator APIAppMenus(Action<Model.APPMenusModel> successAct, Action failureAct)
        {
            string path = "app_menus.json?hash_code=" + EncryptUserHash ();

            int retry = 1;
            // No spinner dialog is shown for this request, and only one attempt is made before
            // GetMessage's failure handling.
            bool showDialog = false;
            yield return StartCoroutine(GetMessage(path, (www) =>
            {
                var aPPInfoModel = new Model.APPMenusModel();

                try
                {
                    // Both parts are mapped from the same response text; an exception from either
                    // leaves the model partly filled with IsParseFailure set.
                    aPPInfoModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo>(www.text);
                    aPPInfoModel.MenuInfo = JsonMapper.ToObject<ResponceData.MenuInfo>(www.text);
                    aPPInfoModel.IsParseFailure = false;
                }
                catch(Exception e)
                {
                    Debug.LogError("APIAppMenus JSON parse failure: " + e.Message);
                    aPPInfoModel.IsParseFailure = true;
                }

                GameManager.DataModelManager.Instance.APPMenusModel = aPPInfoModel;

                successAct(aPPInfoModel);
            },
                (www) =>
                {
                    failureAct();
                }, retry, showDialog));
        }

        /// <summary>
        /// Posts version and device details plus a signed digest, then records elapsed time on the
        /// model. Unlike APIAppMenus, it starts its coroutine itself and returns at once.
        /// </summary>
        public void APIUserLogin(Action<Model.UserLoginModel> successAct, Action failureAct)
        {
            string path = "user_login.json";

            Utils.DeviceInfoUtil deviceInfo = Utils.DeviceInfoUtil.Instance;

            string version = Utils.VersionCheck.ObtainAppVersion();
            string text = string.Empty;
            // The digest input joins version, OS division, device token, OS version and network
            // type in that fixed order, and the server must rebuild the same string. Platform is
            // sent in the body but is not part of the signature.
            string sep = Define.String.AuthHashCode.Separator;
            text += version + sep;
            text += deviceInfo.OSDiv + sep;
            text += deviceInfo.DeviceToken + sep;
            text = text + deviceInfo.OSVersion + sep;
            text = text + deviceInfo.ReachabilityType;
            string auth = ConvSHA1(text);
            var dict = new Dictionary<string, string>();
            dict.Add("version", version);
            dict.Add("os_div", deviceInfo.OSDiv);
            dict.Add("device_token", deviceInfo.DeviceToken);
            dict.Add("os_version", deviceInfo.OSVersion);
            dict.Add("network", deviceInfo.ReachabilityType);
            dict.Add("platform", deviceInfo.Platform);
            dict.Add("auth", auth);
            dict.Add("hash_code", EncryptUserHash());
            // CreateJsonString URI-escapes each key and value, so this body carries escaped text,
            // unlike the JsonMapper.ToJson bodies of registration and reauthorization.
            string json = CreateJsonString(dict);

            // Taken before the request starts, so PassingTime covers network waits and any retries
            // as well as parsing.
            long apiStartMs = Utils.TimeUtil.CurrentTimeMillis();
            StartCoroutine(PostMessage(path, json, (www) =>
            {
                var userLoginModel = new Model.UserLoginModel();

                try
                {
                    userLoginModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo>(www.text);
                    userLoginModel.AuthInfo = JsonMapper.ToObject<ResponceData.AuthInfo>(www.text);
                    userLoginModel.AppVersionStatus = JsonMapper.ToObject(www.text)["app_version_status"].ToString();
                    // Credentials are saved before the update check, so they are kept even when an
                    // update dialog then holds back the success callback.
                    userLoginModel.SaveUserAuthInfoAtPlayerPrefs();
                    if (userLoginModel.HasAppUpdate())
                    {
                        // Returning here skips successAct in this lambda; ShowAppUpdateDialog
                        // calls it later only if the user declines an optional update.
                        ShowAppUpdateDialog(successAct, userLoginModel, apiStartMs);
                        return;
                    }

                    //startMs からの経過ミリ秒をセット
                    userLoginModel.PassingTime = Utils.TimeUtil.CurrentTimeMillis() - apiStartMs;

                    userLoginModel.IsParseFailure = false;
                }
                catch(Exception e)
                {
                    Debug.LogError("APIUserLogin JSON parse failure: " + e.Message);
                    userLoginModel.IsParseFailure = true;
                }

                successAct(userLoginModel);
            },
                (www) => {
                    failureAct();
                }, maxRetryCount: 1, showDialog: true)
            );
        }

        /// <summary>
        /// querys must hold name, bike_type and gender, or the Dictionary indexer throws before any
        /// request is sent. Up to three attempts are made.
        /// </summary>
        public void APIUserRegist(Dictionary<string, string> querys, Action<Model.UserAccountModel> successAct, Action failureAct)
        {
            string path = "user_regists.json";

            Utils.DeviceInfoUtil deviceInfo = Utils.DeviceInfoUtil.Instance;

            var userInfo = new SendData.SendUserRegistsUser();
            userInfo.name = querys["name"];
            userInfo.os_div = deviceInfo.OSDiv;
            userInfo.device_hash = deviceInfo.DeviceHash;
            userInfo.bike_type = querys["bike_type"];
            userInfo.gender = querys["gender"];

            var arrayAuth = new string[] {
                userInfo.name,
                userInfo.os_div,
                userInfo.device_hash,
                userInfo.bike_type,
                userInfo.gender
            };
            // The five user_info fields are joined in array order before hashing; for example A,
            // 1, h, 2, 0 become A_|_1_|_h_|_2_|_0.
            string authHashCode = MakePostAuthParam(arrayAuth);

            var requestObj = new SendData.SenduserRegists();
            requestObj.auth_hash_code = authHashCode;
            requestObj.user_info = userInfo;

            string json = JsonMapper.ToJson(requestObj);

            int retry = 3;
            StartCoroutine(PostMessage(path, json, (www) =>
            {
                var userRegisterModel = new Model.UserAccountModel();

                try
                {
                    userRegisterModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo>(www.text);
                    JsonData jsonObj = JsonMapper.ToObject(www.text);
                    userRegisterModel.AuthHashCode = jsonObj["auth_hash_code"].ToString();
                    userRegisterModel.HashCode = jsonObj["hash_code"].ToString();
                    // The device hash comes from the request rather than the response, so the
                    // model keeps the value that was signed.
                    userRegisterModel.DeviceHash = userInfo.device_hash;
                    userRegisterModel.IsParseFailure = false;
                }
                catch(Exception e)
                {
                    Debug.LogError("APIUserRegist JSON parse failure: " + e.Message);
                    userRegisterModel.IsParseFailure = true;
                }

                successAct(userRegisterModel);
            },
                (www) => {
                    failureAct();
                }, maxRetryCount: retry, showDialog: true)
            );
        }

        /// <summary>
        /// Follows the same flow as registration, with user_code and reauthorize_code in place of
        /// the profile fields. querys must contain both keys, and only one attempt is made.
        /// </summary>
        public void APIUserReauthorizes(Dictionary<string, string> querys, Action<Model.UserAccountModel> successAct, Action failureAct)
        {
            string path = "user_reauthorizes.json";

            Utils.DeviceInfoUtil deviceInfo = Utils.DeviceInfoUtil.Instance;

            var userInfo = new SendData.ReauthorizeParam();
            userInfo.user_code = querys["user_code"];
            userInfo.reauthorize_code = querys["reauthorize_code"];
            userInfo.os_div = deviceInfo.OSDiv;
            userInfo.device_hash = deviceInfo.DeviceHash;

            var arrayAuth = new string[] {
                userInfo.user_code,
                userInfo.reauthorize_code,
                userInfo.os_div,
                userInfo.device_hash
            };
            string authHashCode = MakePostAuthParam(arrayAuth);

            var requestObj = new SendData.SendUserReauthorizes();
            requestObj.auth_hash_code = authHashCode;
            requestObj.user_info = userInfo;

            string json = JsonMapper.ToJson(requestObj);

            int retry = 1;
            StartCoroutine(PostMessage(path, json, (www) =>
            {
                var userAccountModel = new Model.UserAccountModel();

                try
                {
                    userAccountModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo>(www.text);
                    JsonData jsonObj = JsonMapper.ToObject(www.text);
                    userAccountModel.AuthHashCode = jsonObj["auth_hash_code"].ToString();
                    userAccountModel.HashCode = jsonObj["hash_code"].ToString();
                    userAccountModel.DeviceHash = userInfo.device_hash;
                    userAccountModel.IsParseFailure = false;
                }
                catch(Exception e)
                {
                    Debug.LogError("APIUserReauthorizes JSON parse failure: " + e.Message);
                    userAccountModel.IsParseFailure = true;
                }

                successAct(userAccountModel);
            },
                (www) => {
                    var userAccountModel = new Model.UserAccountModel();
                    userAccountModel.APIErrorStatus = _apiErrorStatus;
                    // The failure callback takes no arguments; the reason BaseAPI recorded is read
                    // through the APIErrorStatus property.
                    failureAct();
                }, maxRetryCount: retry, showDialog: true)
            );
        }

        /// <summary>
        /// For an optional update the user gets a choice. Agreeing opens the store and sets
        /// IsOpenStore without calling apiSuccessAct. Declining records elapsed time, including the
        /// time the dialog was open, and continues the login. A forced update only offers the
        /// store, so apiSuccessAct is never called on that path.
        /// </summary>
        void ShowAppUpdateDialog(Action<Model.UserLoginModel> apiSuccessAct, Model.UserLoginModel loginModel, long apiStartMs)
        {
            if(loginModel.IsOptionalUpdate())
            {
                DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                DialogManager.Instance.ShowSelectDialog(Define.Dialog.Message.AppOptionalUpdate, (agreement) =>
                {
                    if(agreement)
                    {
                        Application.OpenURL(Define.ExternalServer.Store.URL);
                        SceneController.LoadSceneController.IsOpenStore = true;
                    }
                    else
                    {
                        //startMs からの経過ミリ秒をセット
                        loginModel.PassingTime = Utils.TimeUtil.CurrentTimeMillis() - apiStartMs;
                        apiSuccessAct(loginModel);
                    }
                });
            }
            else
            {
                DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.AppForceUpdate, (b) =>
                {
                    Application.OpenURL(Define.ExternalServer.Store.URL);
                    SceneController.LoadSceneController.IsOpenStore = true;
                });
            }
        }
    }
}
