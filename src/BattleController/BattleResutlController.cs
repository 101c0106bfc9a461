using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SceneController;
using GameManager;
using ObjectController;
using API;

namespace BattleController {
	
	/// <summary>
	/// Shows the battle result after a delay. Init is a coroutine that reads the result model,
	/// formats the gold, exp and remaining-exp strings, starts icon downloads for reward items,
	/// waits animationTime, and then builds level-up or win content. That content goes into an airy
	/// window on a win and into a submit or select dialog otherwise. SceneCtrl must be set before
	/// Init, because dialog creation and every button callback go through the scene controller.
	/// DialogCtrl keeps the shown dialog so that the status-up button can destroy it.
	/// </summary>
	public class BattleResutlController : MonoBehaviour {
		
		// 各シーンコントローラー
		private BaseBattleSceneController _sceneCtrl;

		// ダイアログ
		private BaseDialogObjController DialogCtrl;
		
		public BattleResutlController ()
		{
		}

		/// <summary>
		/// <para>BattleSceneControllerを設定</para>
		/// </summary>
		public BaseBattleSceneController SceneCtrl {
			set {
				_sceneCtrl = value;
			}
		}

		private void Awake() {
			// 特になにもしない
		}

		/// <summary>
		/// リザルトコンテンツを生成し表示する。
		/// </summary>
		/// <returns>コルーチン</returns>
		public IEnumerator Init(float animationTime) {
			// リザルトのダイアログを生成する
			Model.PlayerBattleResultModel resultModel = DataModelManager.Instance.PlayerBattleResultModel;
			// ランク上限：次のレベルまでの経験値がない
			bool isRankUp = resultModel.CalcRemainingExp() == 0;

			// Zero remaining exp counts as the rank cap; in that case gold shows "+??" and
			// remaining exp shows "--".
			string getGold = (isRankUp)
				? "+??"
				: "+" + resultModel.GetGold;

			string getExp = "+" + resultModel.GetExp;
			// The suffix is "(MAX)" at the cap, or the half-exp notice when gained exp is 0 below
			// the cap; for example, GetExp 0 with 120 remaining gives "+0(入手Exp半減中)".
			if (isRankUp) {
				getExp += "(MAX)";
			} else if(resultModel.GetExp == 0) {
				getExp += "(入手Exp半減中)";
			}

			string remainingExp = (isRankUp)
				? "--"
				: resultModel.CalcRemainingExp().ToString();

			List<Sprite> spriteList = new List<Sprite>();
			List<int> countList = new List<int>();
			// texture_caching? アイテム類は少ないし通常フローではキャッシュに乗らないので問題ないはず
			foreach (ResponceData.GetItems item in resultModel.UserRewards.get_items) {
				// Each download runs as its own coroutine and appends to both lists in its
				// callback. Sprites and counts therefore arrive in completion order, and a failed
				// download adds to neither list. Lists are read when the content is built, so
				// downloads that finish after the wait do not appear.
				StartCoroutine(APIManager.Instance.CommonAPI.DownloadTexture(item.item_path, delegate(WWW www) {
					spriteList.Add(Utils.SpriteTool.CreateSprite(www.texture));
					countList.Add(item.item_count);
				}, delegate() {
					Debug.Log("dl failur");
				}));
			}

			// Counts down by Time.deltaTime once per frame; an animationTime of 0 or less skips
			// the wait entirely.
			float timer = animationTime;
			while (timer > 0.0f) {
				timer -= Time.deltaTime;
				yield return null;
			}

			// ランク上限時のトピックスは表示しない事になった
			RectTransform contentRect;
			if (resultModel.IsLevelup()) {
				// Level-up content is always given 2 status points here.
				contentRect = CreateLevelupContent(getGold, getExp, remainingExp, spriteList, countList, 2);
			} else {
				contentRect = CreateWinContent(getGold, getExp, remainingExp, spriteList, countList);
			}

			// A win uses an airy window, blue after a level-up and white otherwise; any other
			// outcome goes to CreateDialog at 620 by 450.
			if (DataModelManager.Instance.PlayerBattleInfoModel.IsPlayerWin()) {
				AiryStyle windowType = (resultModel.IsLevelup())
					? AiryStyle.BLUE
					: AiryStyle.WHITE;
				DialogCtrl = _sceneCtrl.CreateAiryWindow(contentRect, windowType);
			} else {
				CreateDialog(contentRect, 620.0f, 450.0f);
			}
		}

		/// <summary>
		/// <para>リザルトのダイアログを作成</para>
		/// <para>もしマイルームの木箱に入れるアイテムが報酬にあった場合、</para>
		/// <para>ダイアログは1つしか作成されない</para>
		/// </summary>
		private void CreateDialog(RectTransform contentRect, float width, float height) {
			// When IsGoToMypge is true, only a my-page button is offered. Otherwise the dialog
			// offers my page and continue, and continue searches for the next enemy.
			if (DataModelManager.Instance.PlayerBattleResultModel.IsGoToMypge()) {
				// Mypageに戻るか、Worldに戻るか
				SubmitDialogObjController eachDialog = _sceneCtrl.CallCreateSubmitDialog(width, height);
				// リザルトの中身をくっつける
				eachDialog.SetContent(contentRect);
				// ダイアログの中にいれるボタン
				eachDialog.CreateAndSetButtonImage("btn_mypage");
				// ボタン押した時の挙動をセットしてあげる
				eachDialog.SetCallback(OnClickReturnToMyPage);
				DialogCtrl = eachDialog;
			} else {
				// へやから敵探し
				SelectDialogObjController eachDialog = _sceneCtrl.CallCreateSelectDialog(width, height);
				// リザルトの中身をくっつける
				eachDialog.SetContent(contentRect);
				// ダイアログの中にいれるボタン
				eachDialog.CreateAndSetButtonImages("btn_mypage", "btn_continue");
				// ボタン押した時の挙動をセットしてあげる
				eachDialog.SetCallbacks(OnClickReturnToMyPage, OnClickSearchEnemy);
				DialogCtrl = eachDialog;
			}
		}

		/// <summary>
		/// リザルトの勝利時中身を作成する
		/// </summary>
		/// <returns>ゲットしたゴールド、経験値、残り経験値、アイテムの数等を入れたコンテンツ</returns>
		/// <param name="getExp">入手経験値</param>
		private RectTransform CreateWinContent(string getGold, string getExp, string remainingExp, List<Sprite> spriteList, List<int> countList) {
			// コンテンツプレハブの読み込み
			ResourceManager manager = ResourceManager.Instance;
			string path = Define.Path.Resources.DialogPrefabs + "/BattleWinContent";
			RectTransform origin = manager.LoadAsset<RectTransform>(path);

			// コンテンツの生成
			RectTransform contentObj = UnityEngine.Object.Instantiate(origin) as RectTransform;;

			// The prefab must hold a BattleWinContentController, or the setters below throw.
			BattleWinContentController contentCtrl = contentObj.GetComponent<BattleWinContentController>();
			contentCtrl.SetTexts(getGold, getExp, remainingExp);
			contentCtrl.SetItemImages(spriteList);
			contentCtrl.SetItemCounts(countList);
			
			return contentObj;
		}
		
		/// <summary>
		/// リザルトのレベルアップ時中身を作成する
		/// </summary>
		/// <returns>ゲットしたゴールド、経験値、残り経験値、アイテムの数等を入れたコンテンツ</returns>
		private RectTransform CreateLevelupContent(string getGold, string getExp, string remainingExp, List<Sprite> spriteList, List<int> countList, int getStatusPoints) {
			// コンテンツプレハブの読み込み
			ResourceManager manager = ResourceManager.Instance;
			string path = Define.Path.Resources.DialogPrefabs + "/BattleLevelupContent";
			RectTransform origin = manager.LoadAsset<RectTransform>(path);
			
			// コンテンツの生成
			RectTransform contentObj = UnityEngine.Object.Instantiate(origin) as RectTransform;;

			BattleLevelupContentController contentCtrl = contentObj.GetComponent<BattleLevelupContentController>();
			// The content's status-up button routes back here to OnClickStatusUp.
			contentCtrl.SetCallback(OnClickStatusUp);
			contentCtrl.SetTexts(getGold, getExp, remainingExp, getStatusPoints);
			contentCtrl.SetItemImages(spriteList);
			contentCtrl.SetItemCounts(countList);
			
			return contentObj;
		}

		/// <summary>
		/// マイルームへ戻るボタンを押した時の挙動
		/// </summary>
		private void OnClickReturnToMyPage() {
			_sceneCtrl.ReturnToMyPage();
		}
				
		/// <summary>
		/// 敵を探しに行くを押した時の挙動
		/// </summary>
		private void OnClickSearchEnemy() {
			_sceneCtrl.SearchEnemy();
		}

		/// <summary>
		/// ステータスアップを押した時の挙動
		/// </summary>
		private void OnClickStatusUp() {
			// DialogCtrl is set by CreateDialog or CreateAiryWindow, so this needs the result to
			// have been shown first.
			DialogCtrl.Destroy();
			// The result dialog is removed before control passes to the scene's status-up flow.
			_sceneCtrl.StatusUp();
		}

	}

}
