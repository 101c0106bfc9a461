/*
 * Acts as the single entry point for the team battle screen's UI. The scene controller and the UI
 * buttons call its Request methods, which forward either to the child controllers set in the
 * inspector or back to the scene controller found on the parent. Awake looks up that scene
 * controller, so Init and every method that reaches the scene must run after Awake. Most battle
 * state lives in DataModelManager's TeamBattlesModel, which several methods read or change before
 * they forward. Coroutines for item textures, tickers, recovery, messages and the screen shake run
 * on this component, so they stop if its GameObject is deactivated.
 */
using GameManager;
using Model;
using ObjectController;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace ObjectController.TeamBattle
{
  public class UIController : MonoBehaviour
  {
    [SerializeField]
    private TimeUIController TimeUICtrl;

    [SerializeField]
    private TargetUIController TargetUICtrl;

    [SerializeField]
    private StatusUIController StatusUICtrl;

    [SerializeField]
    private ItemListController ItemListCtrl;

    [SerializeField]
    private AtkItemListController AtkItemListCtrl;

    [SerializeField]
    private TeamBattleDialogController TeamBattleDialogCtrl;

    [SerializeField]
    private ButtonController ButtonCtrl;

    [SerializeField]
    private OptionButtonController optionBtnCtrl;

    [SerializeField]
    private MessageTickerController MessageTickerCtrl;

    [SerializeField]
    private HootingMessageController HootingMsgCtrl;

    [SerializeField]
    private SceneAnimationController SceneAnimationCtrl;

    [SerializeField]
    private OutsiderInfoUIController OutsiderInfoCtrl;

    /// <summary>
    /// Set in Awake from the parent transform; it is null if the parent has no
    /// TeamBattleSceneController.
    /// </summary>
    private SceneController.TeamBattleSceneController SceneCtrl;

    // ----- Public ----- //
    public void Init()
    {
      Model.TeamBattlesModel tbm = DataModelManager.Instance.TeamBattlesModel;
      // The target is placed first, using the rectangle the scene controller finds; this step is
      // skipped while the model has no target user code.
      RequestUpdateTarget(SceneCtrl.RequestFindTargetRectTransform());
      RequestUpdateOutSiderStatus();
      StatusUICtrl.Init();

      // A leader's escape button is disabled.
      if (tbm.IsLeader())
      {
        optionBtnCtrl.DisableEscapeButton();
      }

      List<ResponceData.UserConsumptionPossessions> consumptionList = tbm.FindValidConsumptions();
      ItemListCtrl.Init(consumptionList);
      // Each list is first set up with the model's valid items, and the textures for that same
      // list then download in a coroutine.
      StartCoroutine(ItemListCtrl.DownloadConsumptionTextures(consumptionList));

      List<ResponceData.UserTeamOsAtkPossessions> atkComsumptionList = tbm.FindValidAtkConsumptions();
      AtkItemListCtrl.Init(atkComsumptionList);
      StartCoroutine(AtkItemListCtrl.DownloadConsumptionTextures(atkComsumptionList));

      StartCoroutine(MessageTickerCtrl.CreateTickers());
    }


    public void RequestUpdateTarget(RectTransform targetRectTransform)
    {
      // With no target user code, the target marker is left unchanged.
      if (DataModelManager.Instance.TeamBattlesModel.TargetUserCode == string.Empty)
      {
        return;
      }

      TargetUICtrl.DecideTarget(targetRectTransform);
    }

    public void RequestUpdateTimeGauge()
    {
      TeamBattlesModel tbModel = DataModelManager.Instance.TeamBattlesModel;
      // Advances the model's remaining time by this frame's delta, so this should be called once
      // per frame; the model then decides whether the pre-battle countdown or the battle countdown
      // is shown.
      tbModel.UpdateRemainingTimeAtDeltaTime(Time.deltaTime);
      if (tbModel.IsBeforeBattle())
      {
        TimeUICtrl.UpdateRemainingTimeBeforeBattle();
      }
      else
      {
        TimeUICtrl.UpdateRemainingTimeText();
      }
    }

    public void RequestSetTimeZero()
    {
      TimeUICtrl.SetTimeZero();
    }

    public void RequestUpdateActionGauge()
    {
      StatusUICtrl.RequestUpdateActionGauge();
    }

    public void RequestUpdateVitalityGauge()
    {
      StatusUICtrl.RequestUpdateVitalityGauge();
    }

    public void RequestUpdateTeamStatus()
    {
      StatusUICtrl.RequestUpdateTeamStatus();
    }

    public void RequestUpdateOutSiderStatus()
    {
      Model.TeamBattlesModel tbm = DataModelManager.Instance.TeamBattlesModel;
      // Shows this player's position in the outsider order, as computed by the model.
      OutsiderInfoCtrl.UpdateOutsiderCount(tbm.CalcSeltOutsiderOrder());
    }

    public void RequestUpdateLeaderJoinStatus()
    {
      TeamBattlesModel tbm = DataModelManager.Instance.TeamBattlesModel;
      // The leader join indicator follows the model's flag each time this is called.
      if (tbm.IsFriendLeaderJoin())
      {
        StatusUICtrl.RequestShowOrHideLeaderJoinStatus(true);
      }
      else
      {
        StatusUICtrl.RequestShowOrHideLeaderJoinStatus(false);
      }
    }

    public SelectDialogObjController RequestCreateSelectDialog()
    {
      // Both dialog kinds are created at a fixed size of 500 by 220.
      return TeamBattleDialogCtrl.CreateSelectDialog(500f, 220f);
    }

    public SubmitDialogObjController RequestCreateSubmitDialog()
    {
      return TeamBattleDialogCtrl.CreateSubmitDialog(500f, 220f);
    }

    public void RequestSetUpInsiderButtons()
    {
      ButtonCtrl.SetUpInsiderButtons();
    }

    public void RequestEnableAttackButton()
    {
      ButtonCtrl.EnableOrDisableAttackButton(true);
    }

    public void RequestEnableItemButton()
    {
      ButtonCtrl.EnableOrDisableItemButton(true);
    }

    public void RequestEnableBoostButton()
    {
      ButtonCtrl.EnableOrDisableBoostButton(true);
    }

    public void RequestEnableHootingButton()
    {
      ButtonCtrl.EnableOrDisableHootingButton(true);
    }

    public void RequestDisableAttackButton()
    {
      ButtonCtrl.EnableOrDisableAttackButton(false);
    }

    public void RequestDisableItemButton()
    {
      ButtonCtrl.EnableOrDisableItemButton(false);
    }

    public void RequestDisableBoostButton()
    {
      ButtonCtrl.EnableOrDisableBoostButton(false);
    }

    public void RequestDisableHootingButton()
    {
      ButtonCtrl.EnableOrDisableHootingButton(false);
    }

    public void RequestDisableAllButtons()
    {
      ButtonCtrl.DisableAllButtons();
    }

    /// <summary>
    /// Returned as an enumerator, so the caller must start it as a coroutine. After one second, "1"
    /// stops the attack button's shake, "2" stops the boost button's shake, and any other value
    /// does nothing.
    /// </summary>
    public IEnumerator RequestStopShakeButton(string isMove)
    {
      yield return new WaitForSeconds(1f);

      switch ( isMove )
      {
        case "1":
          ButtonCtrl.StopShakeAttackButton();
          break;

        case "2":
          ButtonCtrl.StopShakeBoostButton();
          break;
      }
    }

    public void RequestShowPossessingItemList()
    {
      ItemListCtrl.UpdateAndShowList();
    }

    public void RequestShowEscapeDialog()
    {
      // Confirming asks the scene controller to escape; cancelling does nothing.
      TeamBattleDialogCtrl.CreateEscapeDialog(delegate ()
      {
        SceneCtrl.RequestEscape();
      },
      delegate () 
      {
      });
    }

    public void RequestMoveAndAttack()
    {
      SceneCtrl.MoveAndAttack();
    }

    public void RequestBoostAndAttack()
    {
      SceneCtrl.BoostAndAttack();
    }

    public void RequestRecover(int mstItemId, int usedCount)
    {
      // Recovery runs as a coroutine on this component, with the item id and count passed on
      // unchanged.
      StartCoroutine(SceneCtrl.RequestRecover(mstItemId, usedCount));
    }

    public void RequestThrow(SendData.TeamBattlesThrow teamBattlesThrow)
    {
      SceneCtrl.Throw(teamBattlesThrow);
    }

    public bool RequestkStatusShowOrHide()
    {
      TeamBattlesModel tbModel = DataModelManager.Instance.TeamBattlesModel;
      // Flips the shared flag, passes the new value to the scene and returns it: e.g. false
      // becomes true, and true is returned.
      tbModel.IsShowStatus = ! tbModel.IsShowStatus;
      SceneCtrl.RequestShowOrHideStatus(tbModel.IsShowStatus);
      return tbModel.IsShowStatus;
    }

    public void RequestShowHootingMsgList()
    {
      HootingMsgCtrl.ShowList();
    }

    public void RequestShowAtkItemList()
    {
      AtkItemListCtrl.UpdateAndShowList();
    }

    public void RequestShowTickers()
    {
      StartCoroutine(MessageTickerCtrl.ShowMessage());
    }

    public void RequestShowHootingMessage()
    {
      MessageTickerCtrl.ShowHootingMessage();
    }

    public void RequestUpdateGridTargetPos()
    {
      TargetUICtrl.UpdateGridTargetPos();
    }

    public void RequestHideTarget()
    {
      TargetUICtrl.Hide();
    }

    public void RequestSendHootingMessage(string message)
    {
      StartCoroutine(SceneCtrl.RequestHootingMessage(message));
    }

    public void RequestCreateSelectMessageDialog(string dialogMsg, Action okAct, Action cancelAct)
    {
      TeamBattleDialogCtrl.CreateSelectMessageDialog(dialogMsg, okAct, cancelAct);
    }

    public void RequestCreateSubmitMessageDialog(string dialogMsg, Action closeAct)
    {
      TeamBattleDialogCtrl.CreateSubmitMessageDialog(dialogMsg, closeAct);
    }

    public void RequestPlayBattleStartAnimation()
    {
      SceneAnimationCtrl.PlayBattleStartAnimation();
    }

    public void RequestPlayBattleWinAnimation()
    {
      SceneAnimationCtrl.PlayWinAnimation();
    }

    public void RequestPlaryBattleLoseAnimation()
    {
      SceneAnimationCtrl.PlayLoseAnimation();
    }

    public void RequestPlayBattleTimeOutAnimation()
    {
      SceneAnimationCtrl.PlayTimeOutAnimation();
    }

    public void RequestPlayBattleStunAnimation()
    {
      SceneAnimationCtrl.PlayStunAnimation();
    }

    public void RequestPlayBattleFlashAnimation(float delay = 0f)
    {
      SceneAnimationCtrl.PlayFlashAnimation(delay);
    }

    public void RequestPlayShakeAnimation(float delay, float animationTime)
    {
      // The shake runs as a coroutine so that it can wait out the delay first.
      StartCoroutine(PlayShakeAnimation(delay, animationTime));
    }

    public void RequestPlayBossAttackRedWarning()
    {
      SceneAnimationCtrl.PlayBossAttackWarningRedAnimation();
    }

    public void RequestPlayBossAttackYellowWarning()
    {
      SceneAnimationCtrl.PlayBossAttackWarningYellowAnimation();
    }

    public void RequestStopBossAttackWarning()
    {
      SceneAnimationCtrl.StopBossAttackWarningAnimation();
    }

    //----- Private ----- //
    private void Awake()
    {
      // Requires this object to be a direct child of the battle scene controller's object.
      SceneCtrl = transform.parent.GetComponent<SceneController.TeamBattleSceneController>();
    }

    private void Start()
    {
    }

    private IEnumerator PlayShakeAnimation(float delay, float animationTime)
    {
      yield return new WaitForSeconds(delay);

      // The whole UI root is shaken by moving its local position.
      RectTransform rTransform = GetComponent<RectTransform>();

      // Runs for about animationTime seconds by adding up frame deltas, with one new offset per
      // frame.
      for ( float elapsedTime = 0; elapsedTime < animationTime; elapsedTime += Time.deltaTime )
      {
        // Range(1, 9) on ints returns 1 to 8, so each axis moves 3 to 24 units.
        int posX = UnityEngine.Random.Range(1, 9) * 3;
        int posY = UnityEngine.Random.Range(1, 9) * 3;

        Vector3 pos = Vector3.zero;

        // Range(1, 10001) returns 1 to 10000, so exactly half of the values choose the positive
        // direction.
        if ( UnityEngine.Random.Range(1, 10001) > 5000 )
        {
          pos.x = posX;
        }
        else
        {
          pos.x = -posX;
        }

        if ( UnityEngine.Random.Range(1, 10001) > 5000 )
        {
          pos.y = posY;
        }
        else
        {
          pos.y = -posY;
        }

        rTransform.localPosition = pos;

        yield return null;
      }

      // Ends back at the origin, so the UI's resting local position is taken to be zero.
      rTransform.localPosition = Vector3.zero;
    }
  }
}
