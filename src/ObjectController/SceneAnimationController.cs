/*
 * Drives the team-battle scene overlay: result banners, a flash, and a pulsing boss-attack warning
 * strip. The result and flash methods set the banner sprites and jump the Animator to a named
 * state. The warning has two levels, red and yellow, tracked by two flags. A single coroutine runs
 * for as long as either flag is set, and it stops on its own once both are cleared. Start must
 * record the warning images' base positions before any warning is played, because the coroutine
 * resets the images to those positions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ObjectController
{
	namespace TeamBattle
	{
		public class SceneAnimationController : MonoBehaviour
		{
			[SerializeField] Image TextImage;
			[SerializeField] Image TextLightImage;
			/// <summary>
			/// Every image gets the warning sprite, but only the first two are slid sideways by the
			/// coroutine. The array therefore needs at least two entries.
			/// </summary>
			[SerializeField] Image[] WarningImageArray;
			/// <summary>
			/// Filled in Start from the images' local positions; the coroutine snaps the images
			/// back here each time it starts.
			/// </summary>
			Vector3[] WarningBasePosArray;
			/// <summary>
			/// Fetched in Awake, so the Animator is ready before any Play method is called from
			/// outside.
			/// </summary>
			Animator MyAnimator;
			bool OnWarningRed = false;
			bool OnWarningYellow = false;

			public void PlayBattleStartAnimation()
			{
				MyAnimator.Play("BattleStart");
			}

			public void PlayWinAnimation()
			{
				Sprite winSprite = GameManager.ResourceManager.Instance.LoadAsset<Sprite>("result_win");
				Sprite winLightSprite = GameManager.ResourceManager.Instance.LoadAsset<Sprite>("result_win_light");
				TextImage.sprite = winSprite;
				TextLightImage.sprite = winLightSprite;
				MyAnimator.Play("Win");
			}

			public void PlayLoseAnimation()
			{
				Sprite loseSprite = GameManager.ResourceManager.Instance.LoadAsset<Sprite>("result_lose");
				TextImage.sprite = loseSprite;
				MyAnimator.Play("Lose");
			}

			public void PlayTimeOutAnimation()
			{
				Sprite timeoutSprite = GameManager.ResourceManager.Instance.LoadAsset<Sprite>("result_timeout");
				TextImage.sprite = timeoutSprite;
				MyAnimator.Play("Lose");
			}

			public void PlayStunAnimation()
			{
				Sprite withdrawalSprite = GameManager.ResourceManager.Instance.LoadAsset<Sprite>("result_withdrawal");
				TextImage.sprite = withdrawalSprite;
				MyAnimator.Play("Lose");
			}

			public void PlayFlashAnimation(float delay)
			{
				// A zero or negative delay plays the flash at once. A positive delay waits in
				// scaled game time through the coroutine.
				if( delay <= 0f )
				{
					MyAnimator.Play("Flash");
				}
				else
				{
					StartCoroutine(PlayFlashAnimationDelay(delay));
				}
			}


			public void PlayBossAttackWarningRedAnimation()
			{
				// Calling this again while red is showing does nothing, so a second coroutine is
				// never started.
				if( OnWarningRed )
				{
					return;
				}

				Sprite warningSprite = GameManager.ResourceManager.Instance.LoadAsset<Sprite>("gve_boss_warning_red");
				for( int i = 0; i < WarningImageArray.Length; i++ )
				{
					WarningImageArray[i].sprite = warningSprite;
					WarningImageArray[i].type = Image.Type.Tiled;
				}
				OnWarningRed = true;

				// If yellow is running, its coroutine keeps looping because OnWarningRed is now
				// true. Only the flag is swapped and the sprite changes in place.
				if( OnWarningYellow )
				{
					OnWarningYellow = false;
				}
				else
				{
					StartCoroutine(UpdateWarningAnimation());
				}
            }

			public void PlayBossAttackWarningYellowAnimation()
			{
				// Red outranks yellow, so yellow is ignored while either warning is active.
				if( OnWarningRed ||
					OnWarningYellow )
				{
					return;
				}
				Sprite warningSprite = GameManager.ResourceManager.Instance.LoadAsset<Sprite>("gve_boss_warning_yellow");
				for( int i = 0; i < WarningImageArray.Length; i++ )
				{
					WarningImageArray[i].sprite = warningSprite;
					WarningImageArray[i].type = Image.Type.Tiled;
				}
				OnWarningYellow = true;

				StartCoroutine(UpdateWarningAnimation());
            }

			public void StopBossAttackWarningAnimation()
			{
				if( !OnWarningRed &&
					!OnWarningYellow )
				{
					return;
				}
				// Clearing the flags is the only way to end the warning; the coroutine sees this
				// on its next frame and hides the images.
				OnWarningRed = false;
				OnWarningYellow = false;
			}

			public void StopAnimation()
			{
				MyAnimator.Play("Idle");
			}

			void Awake()
			{
				MyAnimator = GetComponent<Animator>();
			}

			// Use this for initialization
			void Start()
			{
				WarningBasePosArray = new Vector3[WarningImageArray.Length];
				for( int i = 0; i < WarningImageArray.Length; i++ )
				{
					WarningBasePosArray[i] = WarningImageArray[i].rectTransform.localPosition;
				}
			}

			// deleyした上でフラッシュアニメーションを再生
			IEnumerator PlayFlashAnimationDelay(float delay)
			{
				yield return new WaitForSeconds(delay);
				MyAnimator.Play("Flash");
			}

			IEnumerator UpdateWarningAnimation()
			{
				// Per-second horizontal speeds: image 0 slides left and image 1 slides right,
				// indexed by position in this array.
				float[] moveXParSecArray =
				{
					-100f,
					100f,
				};
				float addAlphaParSec = 1f;

				for( int i = 0; i < WarningImageArray.Length; i++ )
				{
					WarningImageArray[i].rectTransform.localPosition = WarningBasePosArray[i];
				}

				Color currentColor = new Color(1f, 1f, 1f, 0f);
				List<Vector3> startPosList = new List<Vector3>();
				for( int i = 0; i < WarningImageArray.Length; i++ )
				{
					WarningImageArray[i].color = currentColor;
					WarningImageArray[i].gameObject.SetActive(true);
					startPosList.Add(WarningImageArray[i].rectTransform.localPosition);
					Debug.Log("start pos " + i + " = " + WarningImageArray[i].rectTransform.localPosition.ToString());
				}

				float elapsedTime = 0f;
				// Each frame the slide offset wraps every second. For example, at 1.2 s elapsed,
				// image 0 sits 20 px left of its start.
				while( OnWarningRed ||
					OnWarningYellow )
				{
					yield return null;
					elapsedTime += Time.deltaTime;
					if( elapsedTime >= 1f )
					{
						elapsedTime -= 1f;
					}

					for( int i = 0; i < moveXParSecArray.Length; i++ )
					{
						Vector3 posTemp = startPosList[i];
						posTemp.x += moveXParSecArray[i] * elapsedTime;
						WarningImageArray[i].rectTransform.localPosition = posTemp;
					}

					// Alpha ping-pongs at one unit per second: it fades in over about 1 s, then
					// out over about 1 s, reversing at each clamp.
					currentColor.a += addAlphaParSec * Time.deltaTime;
					if( currentColor.a >= 1f )
					{
						currentColor.a = 1f;
						addAlphaParSec *= -1f;
					}
					else if( currentColor.a <= 0f )
					{
						currentColor.a = 0f;
						addAlphaParSec *= -1f;
					}
					for( int i = 0; i < WarningImageArray.Length; i++ )
					{
						WarningImageArray[i].color = currentColor;
					}
				}

				// アニメが切られたので非アクティブに戻す
				currentColor.a = 0f;
				// Also runs when the loop exits, leaving every warning image transparent and
				// inactive until the next warning.
				for( int i = 0; i < WarningImageArray.Length; i++ )
				{
					WarningImageArray[i].color = currentColor;
					WarningImageArray[i].gameObject.SetActive(false);
				}
			}
		}
	}
}// namespace ObjectController
