/*
 * Keeps at most two loaded asset bundles, ordered by when they were added, and unloads the oldest
 * when a third arrives. It also unloads all of them once five seconds of Time.time pass without a
 * Set or Get. Update must run every frame for that timed clear to fire, and each Set or Get pushes
 * the deadline forward while the pool is not empty.
 */
using System.Collections.Generic;
using UnityEngine;
namespace GameManager {
	public class ABPool {
		private const int POOL_COUNT = 2;
		private const float CLEAR_WAIT_SEC = 5.0f;

		private List<AssetBundle> PoolList;
		/// <summary>
		/// Zero means no deadline is armed. Otherwise it holds the Time.time after which Update
		/// clears the pool; Clear sets it back to zero.
		/// </summary>
		private float ClearWaitCounter;

		public ABPool() {
			this.PoolList = new List<AssetBundle>();
			this.ClearWaitCounter = 0;
		}

		public void Update() {
			this.UpdateClearWaitCounter();
		}

		public void Set(string assetBundleName, AssetBundle target) {
			// Renaming the bundle is what lets Get find it later by the name the caller used.
			target.name = assetBundleName;
			if (!this.PoolList.Contains(target)) {
				this.PoolList.Add(target);
				// Example: the pool holds A and B, and C is added. Count becomes 3, so A is
				// unloaded with Unload(false), which keeps any assets already loaded from it, and
				// A is removed from the front.
				if (PoolList.Count > POOL_COUNT) {
					var unload = PoolList[0];
					Debug.Log("unload at " + unload.name + " and load at " + target);
					unload.Unload(false);
					PoolList.RemoveAt(0);
				}
			}
			this.ResetClearWaitCounter();
		}

		public AssetBundle Get(string targetName) {

			ResetClearWaitCounter();

			foreach (AssetBundle ab in PoolList) {
				if (ab.name == targetName) {
					return ab;
				}
			}
			return null;
		}

		public void Clear() {
			this.ClearWaitCounter = 0;
			Debug.Log("ABPool.Clear count:" + PoolList.Count);
			foreach (AssetBundle ab in PoolList) {
				Debug.Log("Unload :" + ab.name);
				ab.Unload(false);
			}
			PoolList.Clear();
		}

		private void UpdateClearWaitCounter() {
			if (0 < this.ClearWaitCounter && this.ClearWaitCounter < Time.time) {
				this.Clear();
			}
		}

		public void ResetClearWaitCounter() {
			// An empty pool does not arm the deadline, so Get misses on an empty pool do not
			// schedule a clear.
			if (PoolList.Count > 0) {
				this.ClearWaitCounter = Time.time + CLEAR_WAIT_SEC;
			}
		}
	}
}
