/*
 * Builds three battle dialogs by pairing a message content object with a one-button or two-button
 * dialog from the DialogController base. Each method fills the content's text, creates a 500 by
 * 220 dialog, attaches the content, sets the button images by name and wires the callbacks. The
 * texture-failure dialog uses plain content from CreateCommonMessageContent. The raid-encounter
 * and help-request dialogs instantiate their own prefab from the dialog prefab folder and read its
 * CommonMessageContentController.
 */
using UnityEngine;
using System;
using UnityEngine.Events;
using SceneController;
using GameManager;
using ObjectController;


namespace BattleController {
	public class BattleDialogController : DialogController {
		
		public BattleDialogController ()
		{
		}

		/// <summary>
		/// テクスチャのDLに失敗した時のダイアログ
		/// </summary>
		/// <param name="dialogMsg">ダイアログに表示するメッセージ</param>
		/// <param name="closeAct">続けるを押した時のコールバック</param>
		public void ShowTextureDLFailureDialog(string dialogMsg, Action closeAct) {
			CommonMessageContentController contentCtrl = CreateCommonMessageContent();
			contentCtrl.SetText(dialogMsg);

			// This is a one-button dialog, so closeAct is the only callback and runs when the
			// continue button is pressed.
			SubmitDialogObjController dialogCtrl = CreateSubmitDialog(500.0f, 220.0f);
			dialogCtrl.SetContent(contentCtrl.CachedRectTransform);
			dialogCtrl.CreateAndSetButtonImage("btn_continue");
			dialogCtrl.SetCallback(closeAct);
		}
		
		/// <summary>
		/// レイドボス出現直前エンカウントのダイアログ
		/// </summary>
		/// <param name="dialogMsg">ダイアログに表示するメッセージ</param>
		/// <param name="okAct">戦闘に入るを押した時のコールバック</param>
		/// <param name="cancelAct">戦闘を抜けるを押した時のコールバック</param>
		public void CreateRaidEncounterDialog(string dialogMsg, Action okAct, Action cancelAct) {

			// コンテンツプレハブの読み込み
			ResourceManager manager = ResourceManager.Instance;
			string path = Define.Path.Resources.DialogPrefabs + "/RaidEncounterContent";
			RectTransform origin = manager.LoadAsset<RectTransform>(path);
			// コンテンツの生成
			RectTransform contentObj = UnityEngine.Object.Instantiate(origin) as RectTransform;
			// The prefab must carry a CommonMessageContentController, otherwise contentCtrl is
			// null and SetText throws.
			CommonMessageContentController contentCtrl = contentObj.GetComponent<CommonMessageContentController>();
			contentCtrl.SetText(dialogMsg);

			SelectDialogObjController dialogCtrl = CreateSelectDialog(500.0f, 220.0f);
			dialogCtrl.SetContent(contentObj);
			dialogCtrl.CreateAndSetButtonImages("btn_escape_battle", "btn_enter_battle");
			// Callbacks are passed cancel first, in the same order as the button images, so escape
			// maps to cancelAct and enter maps to okAct.
			dialogCtrl.SetCallbacks(cancelAct, okAct);
		}

		/// <summary>
		/// ヘルプ求めるかダイアログ
		/// </summary>
		/// <param name="dialogMsg">ダイアログに表示するメッセージ</param>
		/// <param name="okAct">求むボタンを押した時のコールバック</param>
		/// <param name="cancelAct">戦闘へ戻るを押した時のコールバック</param>
		public void CreateRequestHelpDialog(string dialogMsg, Action okAct, Action cancelAct) {

			// コンテンツプレハブの読み込み
			ResourceManager manager = ResourceManager.Instance;
			string path = Define.Path.Resources.DialogPrefabs + "/RaidHelpContent";
			RectTransform origin = manager.LoadAsset<RectTransform>(path);

			// コンテンツの生成
			RectTransform contentObj = UnityEngine.Object.Instantiate(origin) as RectTransform;

			// メッセージを設定する
			CommonMessageContentController contentCtrl = contentObj.GetComponent<CommonMessageContentController>();
			contentCtrl.SetText(dialogMsg);

			SelectDialogObjController dialogCtrl = CreateSelectDialog(500.0f, 220.0f);
			// CachedRectTransform is read from the same instantiated object, so it is the same
			// RectTransform as contentObj.
			dialogCtrl.SetContent(contentCtrl.CachedRectTransform);
			dialogCtrl.CreateAndSetButtonImages("btn_help_cancel", "btn_reqest_help");
			dialogCtrl.SetCallbacks(cancelAct, okAct);
		}
	}
}
