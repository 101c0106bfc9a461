using UnityEngine.Assertions;
using UnityEngine;
using System;

namespace GameManager {
	
	public interface IRMAssetBundleAsyncHandler {
		string AssetBundleName { get; }
	}
	
	/// <summary>
	/// Implementers must also provide Dispose; IsDone reports completion.
	/// </summary>
	public interface IRMAsyncHandler : IDisposable {
		bool IsDone { get; }
	}
}
