/*
 * Lists the error categories an API call can be tagged with, plus None.
 */
using UnityEngine;

namespace API
{
	public enum APIErrorStatus{
		None,
		NetworcError,
		Forbidden,
		NotFound,
		DeviceLock,
		InternalServerError,
		ServerMaintenance,
		Other
	}
}
