/*
 * Awake marks the list as not yet created and takes the UIController from the parent object.
 */
using UnityEngine;
using GameManager;
using Utils;

namespace ObjectController.TeamBattle
{
	public class BaseTeamItemListController : BaseItemListController
	{
		protected UIController UICtrl;

		protected override void Awake()
		{
			IsListCreate = false;
			UICtrl = transform.parent.GetComponent<UIController>();
		}
	}
}
