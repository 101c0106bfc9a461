/*
 * Defines the link name constant that is matched for opening the store.
 */
using UnityEngine;

namespace Define.WEB_HOOK
{
	public struct OpenStore	{ public const string LinkName  = "open_store";}
}
