/*
 * Defines a link name and the query parameter key carrying its URL.
 */
using UnityEngine;

namespace Define.WEB_HOOK
{
	public struct LinkBlank { public const string LinkName = "app_linkblank"; public const string ParamUrl="url";}
}
