using System;
using System.Collections.Generic;
using UnityEngine;
using ObjectController.TeamBattle;
using GameManager;
using Model;

namespace ObjectController.TeamBattle {

	/// <summary>
	/// キャラクターの描写の兄弟ソートを行うクラス.
	/// </summary>
	public class CharacterSiblingController : MonoBehaviour {

		private PlayerController PlayerCtrl;
		private EnemyController EnemyCtrl;

		public CharacterSiblingController()
		{
		}

		/// <summary>
		/// キャラクターのある座標によって描写を並び変える.
		/// </summary>
		public void SortSiblingIndex()
		{
			var userCode = DataModelManager.Instance.UserDataModel.UserCode;
			var targetUserCode = DataModelManager.Instance.TeamBattlesModel.TargetUserCode;
			var playerObjCtrl = PlayerCtrl.FindBasePlayerObjController (userCode);
			var targetObjCtrl = EnemyCtrl.FindBasePlayerObjController (targetUserCode);
			var ctrlList = new List<BasePlayerObjController> ();
			ctrlList.AddRange(PlayerCtrl.CreateOutsideBasePlayerObjCtrlList());
			ctrlList.AddRange(PlayerCtrl.CreateBasePlayerObjCtrlList());
			ctrlList.AddRange(EnemyCtrl.CreateOutsideBasePlayerObjCtrlList());
			ctrlList.AddRange(EnemyCtrl.CreateBasePlayerObjCtrlList());
			ctrlList.Sort ((a, b) => {
				// Codes ending in "_f" go to the front of the list, which is drawn first, behind
				// everyone, unless that object is the target; two of them count as level.
				if (a.UserCode.EndsWith ("_f") && a != targetObjCtrl) {
					return (b.UserCode.EndsWith ("_f") && b != targetObjCtrl) ? 0 : -1;
				}
				if (b.UserCode.EndsWith ("_f") && b != targetObjCtrl) {
					return 1;
				}
				// Coordinates are cut to int, so objects within a pixel of each other count as
				// level and fall through to the next rule.
				if ((int)a.LocalPosition.y > (int)b.LocalPosition.y) {
					return -1;
				} else if ((int)a.LocalPosition.y < (int)b.LocalPosition.y) {
					return 1;
				}
				if ((int)a.LocalPosition.x > (int)b.LocalPosition.x) {
					return -1;
				} else if ((int)a.LocalPosition.x < (int)b.LocalPosition.x) {
					return 1;
				}
				// Each tie rule returns 1 one way and -1 the other, so tied objects sort the same
				// whichever way List.Sort compares them.
				if (a == playerObjCtrl && b != playerObjCtrl) {
					//プレイヤーは背景アーマーよりもy座標は小さいがキャラの座標の兄弟順的には前にならなければいけない
					return 1;
				} else if (b == playerObjCtrl && a != playerObjCtrl) {
					return -1;
				} else if (a == targetObjCtrl && b != targetObjCtrl) {
					//ターゲットはXとYが同じ物以外よりは前に来てくれないといけないがプレイヤーには負ける
					return 1;
				} else if (b == targetObjCtrl && a != targetObjCtrl) {
					return -1;
				}
				return 0;
			});
			// The position in the sorted list becomes the sibling index, so later entries are
			// drawn over earlier ones.
			for(int i=0;i<ctrlList.Count;i++){
				ctrlList[i].SetSiblingIndex(i);
			}
		}

		private void Awake()
		{
			PlayerCtrl = GetComponent<PlayerController>();
			EnemyCtrl = GetComponent<EnemyController>();
		}

		// Use this for initialization
		void Start () {
		}

		// Update is called once per frame
		void Update () {
		}
	}
}
