/*
 * Shows a fixed escape-confirmation message as a select dialog and passes the caller's ok and
 * cancel actions through unchanged.
 */
using System;
using UnityEngine;

namespace ObjectController
{
    public class TeamBattleDialogController : DialogController
    {
        private const string ESCAPE_DIALOG_MESSAGE = "一旦戻って体制を立て直すか？\n再度参戦するには行動力が必要だぜ！";

        public void CreateEscapeDialog(Action okAct, Action cancelAct)
        {
            CreateSelectMessageDialog(ESCAPE_DIALOG_MESSAGE, okAct, cancelAct);
        }
    }
}
