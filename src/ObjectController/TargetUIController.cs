/*
 * Places the target marker, made of a large and a small image, in one of two modes. DecideTarget
 * locks onto a RectTransform, tints the marker red and starts the "OnTarget" animation. Update
 * then makes the marker follow that transform every frame. UpdateGridTargetPos instead pins the
 * marker to the model's grid cell in green and stops the following. Outsiders never see the
 * marker.
 */
using UnityEngine;
using UnityEngine.UI;
using GameManager;

namespace ObjectController
{
	namespace TeamBattle
	{
		public class TargetUIController : MonoBehaviour
		{
			[SerializeField] Image TargetBigImage;		// グリッド表示座標へ表示する際の大きい表示
			[SerializeField] Image TargetSmallImage;	// 敵オブジェクト座標へ表示する際の小さい表示
			/// <summary>
			/// Cached in Awake from the two images so that the per-frame following does not fetch
			/// them again.
			/// </summary>
			RectTransform TargetBigRectTransform;
			RectTransform TargetSmallRectTransform;
			Animator TargetAnimator;
			/// <summary>
			/// True only while following an enemy transform; Update reads it to decide whether to
			/// track.
			/// </summary>
			bool OnTargetEnemy = false;
			RectTransform TargetRectTransform;

			/// <summary>
			/// ターゲット表示を更新する
			/// UpdateGridTargetPos()は表示座標が違うだけで内容は同じなので、
			/// UpdateGridTargetPos()を使うこと
			/// </summary>
			/// <param name="targetRectTransform">targetRectTransform</param>
			public void DecideTarget(RectTransform targetRectTransform)
			{
				if (targetRectTransform == null ||
					DataModelManager.Instance.TeamBattlesModel.IsOutsider())
				{
					Hide();
					return;
				}
				Show();

				TargetRectTransform = targetRectTransform;

				// 赤く表示する
				var fixColor = new Color(1f, 0f, 0f, 0.5f);
				TargetBigImage.color = fixColor;
				TargetSmallImage.color = fixColor;

				// アニメーション再生
				if (OnTargetEnemy)
				{
					return;
				}
				OnTargetEnemy = true;
				TargetAnimator.Play("OnTarget");
			}

			/// <summary>
			/// ターゲット表示を更新する
			/// DecideTarget()は表示座標が違うだけで内容は同じなので、
			/// UpdateGridTargetPos()を使うこと
			/// </summary>
			public void UpdateGridTargetPos()
			{
				if (DataModelManager.Instance.TeamBattlesModel.IsOutsider())
				{
					Hide();
					return;
				}
				Show();

				const int GRID_SIZE = 20;
				// Each cell is 20 units wide, and the marker goes to the cell centre: cell (3, 5)
				// gives (70, 110). GRID_SIZE / 2 is integer division, which gives 10.
				var pos = new Vector2(DataModelManager.Instance.TeamBattlesModel.TargetGridPosX * GRID_SIZE + GRID_SIZE / 2,
											DataModelManager.Instance.TeamBattlesModel.TargetGridPosY * GRID_SIZE + GRID_SIZE / 2);

				TargetBigRectTransform.localPosition = pos;
				TargetSmallRectTransform.localPosition = pos;

				// 緑く表示する
				var fixColor = new Color(0f, 1f, 0f, 0.5f);
				TargetBigImage.color = fixColor;
				TargetSmallImage.color = fixColor;

				// アニメーション再生
				OnTargetEnemy = false;
				TargetAnimator.Play("None");
			}

			/// <summary>
			/// ターゲット表示を消す
			/// </summary>
			public void Hide()
			{
				TargetBigRectTransform.gameObject.SetActive(false);
				TargetSmallRectTransform.gameObject.SetActive(false);
				TargetRectTransform = null;

				// アニメーション停止
				OnTargetEnemy = false;
				TargetAnimator.Play("None");
			}

			void Awake()
			{
				TargetAnimator = GetComponent<Animator>();

				TargetBigRectTransform = TargetBigImage.rectTransform;
				TargetSmallRectTransform = TargetSmallImage.rectTransform;
			}

			void Start()
			{
			}

			void Update()
			{
				if (OnTargetEnemy)
				{
					UpdateEnemyTargetPos();
				}
			}

			void Show()
			{
				TargetBigRectTransform.gameObject.SetActive(true);
				TargetSmallRectTransform.gameObject.SetActive(true);
			}

			void UpdateEnemyTargetPos()
			{
				// A destroyed target also compares equal to null under Unity's object equality, so
				// the marker hides instead of throwing.
				if(TargetRectTransform == null)
				{
					Hide();
					return;
				}
				// Copies the world position rather than the local one, because the target may sit
				// under a different parent.
				TargetBigRectTransform.position = TargetRectTransform.position;
				TargetSmallRectTransform.position = TargetRectTransform.position;
			}
		}
	}
}// namespace ObjectController
