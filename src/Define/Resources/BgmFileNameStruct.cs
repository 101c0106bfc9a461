/*
 * Maps each background-music context to its resource file name.
 */
using UnityEngine;

namespace Define.Resources
{
	public struct BgmFileNameStruct{
		public const string WEB = "BGM001";
		public const string BATTLE = "BGM002";
		public const string RAID_BATTLE = "BGM003";
		public const string GvG = "BGM004";
	}
}
