/*
 * Holds a menu response and whether the menu bar has been enabled.
 */
using System.Collections.Generic;

namespace Model
{
	public class APPMenusModel : BaseDataModel
	{
		public APPMenusModel() : base()
		{}
		private ResponceData.MenuInfo _menuInfo;
		public ResponceData.MenuInfo MenuInfo
		{
			get
			{
				return _menuInfo;
			}
			set
			{
				_menuInfo = value;
			}
		}
		
		public List<ResponceData.MenuInfo_Arr> GetMenuList()
		{
			// Returns null, not an empty list, when the menu list is missing or empty, so callers
			// must check for null.
			if (_menuInfo.app_menus == null || _menuInfo.app_menus.Count <= 0) {
				return null;
			}
			return _menuInfo.app_menus;
		}
		
		private bool IsEnable;
		
		public bool IsMenuBarEnable() {
			return IsEnable;
		}
		public void EnableMenuBar() {
			IsEnable = true;
		}
	}
}
