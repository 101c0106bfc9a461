/*
 * Runs the scene shown after registration. On start it marks the scene loaded, hides and clears
 * the webview, and logs in. A successful login downloads menu data and then loads my page. A
 * failed login shows a user-not-found dialog or moves to the error scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using SendData;
using ResponceData;
using Utils;
using API;
using GameManager;
using Model;
using Define;

namespace SceneController 
{
	public class RegistSceneController :BaseSceneController
	{
		public RegistSceneController ()
		{
		}

		void Start ()
		{
			IsBeforeRegister = false;
            SceneLoder.IsSceneLoadFinished = true;
			WebviewManager.Instance.HideWebview ();
			WebviewManager.Instance.ClearHistory ();
			SendLogin ();
		}

		void Update ()
		{
		}

        private void SendLogin ()
        {
            var api = GameManager.APIManager.Instance.ApplicationControllAPI;
            api.APIUserLogin ((loginModel) => {
                if (!loginModel.IsAPISuccess ()) {
                    ShowLoginFailureDialog ();
                    return;
                } 
                // Any button on the retry dialog logs in again.
                if (loginModel.IsParseFailure) {
                    DialogManager.Instance.SetLabel ("はい", "いいえ", "閉じる");
                    DialogManager.Instance.ShowSubmitDialog (Define.Dialog.Message.ApiRetry, (b) => {
                        SendLogin();
                    });
                    return;
                }
                StartCoroutine (PrepareNextScene ());
            }, () => {
                // Forbidden and not-found show the user-data dialog. Server errors and maintenance
                // go to ErrorScene; any other status does nothing.
                if (api.APIErrorStatus == API.APIErrorStatus.Forbidden
                    || api.APIErrorStatus == API.APIErrorStatus.NotFound) {
                    ShowLoginFailureDialog ();
                }
                if (api.APIErrorStatus == API.APIErrorStatus.InternalServerError
                    || api.APIErrorStatus == API.APIErrorStatus.ServerMaintenance) {
                    SceneLoder.Instance.LoadScene ("ErrorScene");
                    return;
                }
            });
        }
        
        private IEnumerator PrepareNextScene ()
        {
            //ログイン状態を取るために通信が必要で、更にダウンロードしたデータの消費期限確保のため通信が必要
            //マスターデータと、仲間＆戦闘中のレイドのデータをDLする
            yield return StartCoroutine (DownloadMenuInfo ());
            LoadMyPage ();
        }

		private void ShowLoginFailureDialog ()
		{
			// The dialog text is filled with the user's code and the support URL.
			var message = String.Format (Define.Dialog.Message.UserDataNotFound,
				DataModelManager.Instance.UserDataModel.UserCode, Define.ExternalServer.Support.URL);
			DialogManager.Instance.SetLabel ("はい", "いいえ", "閉じる"); 
			// The empty callback closes the dialog without retrying or leaving the scene.
			DialogManager.Instance.ShowSubmitDialog (message, (b) => {
			});
		}

        /// <summary>
        /// Pausing and resuming do nothing here, so a resume does not repeat the login.
        /// </summary>
        protected override void ExecDerivativePauseAction ()
        {
        }
        protected override void ExecDerivativeResumeAction ()
        {
        }
    }
}
