/*
 * Renders one team's status panel: leader and flag HP gauges, the team name, and the leader icon
 * with its join-state pulse. UpdateGauge writes the gauge values and switches the red danger pulse
 * on or off. Update then animates that pulse, the join-status fade and the icon swap each frame
 * from the flags left behind. The leader icon starts as a placeholder and switches to the
 * downloaded sprite only once joining is shown and the download has finished. All animations step
 * by fixed amounts per frame, so their speed depends on frame rate.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GameManager;
using LitJson;

namespace ObjectController
{
	namespace TeamBattle
	{
		public class TeamStatusUIController : MonoBehaviour
		{
			/// <summary>
			/// Alpha step per frame for the join-status image. At 0.03 a full fade from 0 to 1
			/// takes about 34 frames.
			/// </summary>
			private const float ADD_IMAGE_ALPHA = 0.03f;
			/// <summary>
			/// Gauges below half fill pulse red. A fill of exactly 0.5 counts as safe.
			/// </summary>
			private const float HP_DANGER_RATIO = 0.5f;
			private const string HP_TEXT_FORMAT = "{0, 4} / {1, 4}";

			[SerializeField] Slider LeaderHpSlider;
			[SerializeField] Slider FlagHpSlider;
			[SerializeField] Text LeaderHpText;
			[SerializeField] Text FlagHpText;
			[SerializeField] Text TeamName;
			[SerializeField] Image LeaderIconImage;
			[SerializeField] Image[] HpLabelImageArray;
			[SerializeField] Image LeaderJoinStatusImage;
			UIController UICtrl;

			bool IsLeaderHpDanger = false;
			bool IsFlagHpDanger = false;
			/// <summary>
			/// The signed per-frame step for the red channel; its sign flips at 0 and 1 to make the
			/// pulse.
			/// </summary>
			float AddLeaderTextColor = 0f;
			float AddFlagTextColor = 0f;
			bool OnLeaderJoinStatusAnimation = false;
			float LeaderJoinStatusImageAddAlpha = 0f;
			/// <summary>
			/// Stays null until the download callback runs, and ChangeThmbnailSprite waits on it.
			/// </summary>
			Sprite LeaderThumbnailSprite = null;
			Sprite LeaderNotJoinThumbnailSprite;

			public void SetTeamName(string teamName)
			{
				TeamName.text = teamName;
			}

			public void DownloadLeaderIcon(string path)
			{
				StartCoroutine(APIManager.Instance.CommonAPI.DownloadTexture(path,
				(www) =>
				{
					// Runs when the download succeeds; the failure callback only logs, so the
					// placeholder icon stays.
					LeaderThumbnailSprite = Utils.SpriteTool.CreateSprite(www.texture);
				},
				() =>
				{
					Debug.LogError("leader icon dl failure. url is " + path);
				},
				1));
			}

			/// <summary>
			/// ゲージの表示を更新する
			/// </summary>
			/// <param name="leaderData">リーダー情報</param>
			/// <param name="flagData">チーム情報</param>
			/// <param name="isPlayerTeam">自チームか</param>
			/// <param name="isGvE">GvEバトルか</param>
			public void UpdateGauge(JsonData leaderData, JsonData flagData, bool isPlayerTeam, bool isGvE)
			{
				// リーダー情報を表示する
				// GvE時は自チームのリーダー表示を行わない
				if (!isGvE || !isPlayerTeam)
				{
					// An enemy or non-GvE team with no leader record leaves the leader gauge as it
					// was.
					if (leaderData != null)
					{
						int hp = (int)leaderData["hp"];
						int maxHp = (int)leaderData["max_hp"];
						LeaderHpText.text = string.Format(HP_TEXT_FORMAT, hp, maxHp);
						LeaderHpSlider.value = (float)hp / (float)maxHp;

						// HPが半分以下になったら警告表示する
						if (LeaderHpSlider.value < HP_DANGER_RATIO)
						{
							StartLeaderHpDangerEffect();
						}
						else
						{
							StopLeaderHpDangerEffect();
						}
					}
				}

				// GvEで自チーム時はリーダーに旗の情報を使う
				// リーダーが存在しないので、どのような状態でも旗の情報が存在する
				if (isGvE &&
					isPlayerTeam &&
					flagData != null)
				{
					int hp = (int)flagData["hp"];
					int maxHp = (int)flagData["max_hp"];
					LeaderHpText.text = string.Format(HP_TEXT_FORMAT, hp, maxHp);
					// Example: 40 of 100 gives 0.4, which is below 0.5, so the pulse starts.
					LeaderHpSlider.value = (float)hp / (float)maxHp;

					// HPが半分以下になったら警告表示する
					if (LeaderHpSlider.value < HP_DANGER_RATIO)
					{
						StartLeaderHpDangerEffect();
					}
					else
					{
						StopLeaderHpDangerEffect();
					}
				}

				// 喪失者がいたら旗の情報を表示する
				// GvE時は行わない
				// 旗の情報がとれないバトルタイプでも行わない
				// NOTE:
				// ・喪失で旗の情報を取れないとき、nullが入る
				// ・TRTのような旗の情報が取れないとき、nullが入る
				if (!isGvE &&
					flagData != null)
				{
					int hp = (int)flagData["hp"];
					int maxHp = (int)flagData["max_hp"];
					FlagHpText.text = string.Format(HP_TEXT_FORMAT, hp, maxHp);
					FlagHpSlider.value = (float)hp / (float)maxHp;

					// HPが半分以下になったら警告表示する
					if (FlagHpSlider.value < HP_DANGER_RATIO)
					{
						StartFlagHpDangerEffect();
					}
					else
					{
						StopFlagHpDangerEffect();
					}
				}
			}

			/// <summary>
			/// リーダー参戦状況を表示する
			/// </summary>
			/// <param name="isJoin">参戦しているか</param>
			public void ShowOrHideLeaderJoinStatus(bool isJoin)
			{
				OnLeaderJoinStatusAnimation = isJoin;
			}

			public void InitFriendStatus(bool isGvE)
			{
				try
				{
					if (isGvE)
					{
						// Index 0 is the non-GvE label and index 1 the GvE label. With fewer than
						// two entries the index error is caught and logged instead of thrown.
						HpLabelImageArray[0].gameObject.SetActive(false);
						HpLabelImageArray[1].gameObject.SetActive(true);
						FlagHpSlider.gameObject.SetActive(false);
					}
					else
					{
						HpLabelImageArray[0].gameObject.SetActive(true);
						HpLabelImageArray[1].gameObject.SetActive(false);
					}
				}
				catch (Exception e)
				{
					Debug.LogError("InitFriendStatus failure: " + e.Message);
				}
			}

			public void InitEnemyStatus(bool isGvE)
			{
				try
				{
					if (isGvE)
					{
						HpLabelImageArray[0].gameObject.SetActive(false);
						HpLabelImageArray[1].gameObject.SetActive(true);
						FlagHpSlider.gameObject.SetActive(false);
					}
					else
					{
						HpLabelImageArray[0].gameObject.SetActive(true);
						HpLabelImageArray[1].gameObject.SetActive(false);
					}
				}
				catch (Exception e)
				{
					Debug.LogError("InitEnemuStatus failure: " + e.Message);
				}
			}

			void Awake()
			{
				UICtrl = transform.parent.GetComponent<UIController>();

				// Loaded in Awake so the icon shows the placeholder before any download or join
				// status arrives.
				LeaderNotJoinThumbnailSprite = ResourceManager.Instance.LoadAsset<Sprite>("gve_leader_not_found");
				LeaderIconImage.sprite = LeaderNotJoinThumbnailSprite;
			}

			// Use this for initialization
			void Start()
			{
				LeaderJoinStatusImageAddAlpha = ADD_IMAGE_ALPHA;
			}

			// Update is called once per frame
			void Update()
			{
				UpdateLeaderHpDangerEffect();
				UpdateFlagHpDangerEffect();
				UpdateLeaderJoinStatusImageColor();
				ChangeThmbnailSprite();
			}

			void StartLeaderHpDangerEffect()
			{
				// Returns early on repeat calls, so UpdateGauge refreshing every tick does not
				// reset the pulse step mid-cycle.
				if( IsLeaderHpDanger )
				{
					return;
				}
				IsLeaderHpDanger = true;

				// Moving 0.05 per frame takes the red channel from 0 to 1 in 20 frames, and then
				// it reverses.
				AddLeaderTextColor = 0.05f;
			}

			void StartFlagHpDangerEffect()
			{
				if( IsFlagHpDanger )
				{
					return;
				}
				IsFlagHpDanger = true;

				AddFlagTextColor = 0.05f;
			}

			void StopLeaderHpDangerEffect()
			{
				IsLeaderHpDanger = false;
				// Stopping resets the text to black, which is also where the pulse starts.
				LeaderHpText.color = Color.black;
			}

			void StopFlagHpDangerEffect()
			{
				IsFlagHpDanger = false;
				FlagHpText.color = Color.black;
			}

			void UpdateLeaderHpDangerEffect()
			{
				if( !IsLeaderHpDanger )
				{
					return;
				}

				Color colorTemp = LeaderHpText.color;
				colorTemp.r += AddLeaderTextColor;
				// The red channel is clamped to the range 0 to 1 and the step is reversed at
				// either end. Other channels are untouched, so the pulse runs between black and
				// red.
				if( colorTemp.r <= 0f )
				{
					colorTemp.r = 0f;
					AddLeaderTextColor *= -1f;
				}
				else if( colorTemp.r >= 1f )
				{
					colorTemp.r = 1f;
					AddLeaderTextColor *= -1f;
				}
				LeaderHpText.color = colorTemp;
			}

			void UpdateFlagHpDangerEffect()
			{
				if( !IsFlagHpDanger )
				{
					return;
				}

				Color colorTemp = FlagHpText.color;
				colorTemp.r += AddFlagTextColor;
				if( colorTemp.r <= 0f )
				{
					colorTemp.r = 0f;
					AddFlagTextColor *= -1f;
				}
				else if( colorTemp.r >= 1f )
				{
					colorTemp.r = 1f;
					AddFlagTextColor *= -1f;
				}
				FlagHpText.color = colorTemp;
			}

			void ChangeThmbnailSprite()
			{
				Vector2 fixSize = new Vector2(90f, 80f);

				if( OnLeaderJoinStatusAnimation )
				{
					// While joining is shown but the download has not finished, the current sprite
					// and size are left as they are.
					if( LeaderThumbnailSprite == null )
					{
						return;
					}
					LeaderIconImage.sprite = LeaderThumbnailSprite;

					Rect leaderIconTextureRect = LeaderThumbnailSprite.rect;
					// Keeps a height of 80 and scales the width by the sprite's aspect ratio. A
					// 200×100 sprite gives 200 / (100 / 80) = 160, so the icon is 160×80.
					float setImageWidth = leaderIconTextureRect.width / (leaderIconTextureRect.height / fixSize.y);
					LeaderIconImage.rectTransform.sizeDelta = new Vector2(setImageWidth, fixSize.y);
				}
				else
				{
					LeaderIconImage.sprite = LeaderNotJoinThumbnailSprite;
					LeaderIconImage.rectTransform.sizeDelta = fixSize;
				}
			}

			void UpdateLeaderJoinStatusImageColor()
			{
				if( LeaderJoinStatusImage == null )
				{
					return;
				}

				if( !OnLeaderJoinStatusAnimation )
				{
					// Joining switched off snaps the image to transparent and resets the step, so
					// the next pulse fades in from zero.
					LeaderJoinStatusImage.color = new Color(1f, 1f, 1f, 0f);
					LeaderJoinStatusImageAddAlpha = ADD_IMAGE_ALPHA;
					return;
				}

				Color colorTemp = LeaderJoinStatusImage.color;
				colorTemp.a += LeaderJoinStatusImageAddAlpha;
				if( colorTemp.a >= 1f )
				{
					colorTemp.a = 1f;
					LeaderJoinStatusImageAddAlpha *= -1f;
				}
				else if( colorTemp.a <= 0f )
				{
					colorTemp.a = 0f;
					LeaderJoinStatusImageAddAlpha *= -1f;
				}
				LeaderJoinStatusImage.color = colorTemp;
			}
		}
	}
}// namespace ObjectController
