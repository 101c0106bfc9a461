/*
 * Defines the link name constant that is matched for opening a URL.
 */
using UnityEngine;

namespace Define.WEB_HOOK
{
	public struct OpenUrl		{ public const string LinkName  = "open_url";}
}
