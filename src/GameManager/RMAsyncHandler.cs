/*
 * Tracks a keyed set of pending async loads and reports when all of them have finished. Add
 * ignores a key that is already present, and it also keeps handlers that load from an asset bundle
 * in a list sorted by bundle name. Remove and Clear dispose the handlers they drop. IsDone polls
 * every handler, and for the asset bundle handlers that polling is what advances their loading
 * steps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace GameManager {
	public class RMAsyncLoadHelper<K> {
		Dictionary<K, IRMAsyncHandler> Table;
		List<IRMAssetBundleAsyncHandler> ABLoadList;

		public RMAsyncLoadHelper() {
			this.Table = new Dictionary<K, IRMAsyncHandler>();
			this.ABLoadList = new List<IRMAssetBundleAsyncHandler>();
		}

		public Dictionary<K, IRMAsyncHandler>.KeyCollection Keys {
			get {
				return this.Table.Keys;
			}
		}

		public int Count {
			get {
				return this.Table.Count;
			}
		}

		public bool IsDone {
			get {
				bool isDone = true;
				// The loop does not stop at the first unfinished handler, because every bundle
				// handler must be polled so that each one advances its own load.
				foreach(var value in this.ABLoadList) {
					if(!value.IsDone) {
						isDone = false;
					}
				}
				// Once every bundle handler reports done, the list is emptied so later calls only
				// poll Table. The handlers themselves stay in Table.
				if(isDone && ABLoadList.Count > 0) {
					// Dependで相互参照になるケースは回避
					ABLoadList.Clear();
				}

				// Table also holds the bundle handlers polled above, so they are read a second
				// time here.
				foreach(var value in this.Table.Values) {
					if(!value.IsDone) {
						isDone = false;
					}
				}

				return isDone;
			}
		}

		public void Add(K key, IRMAsyncHandler value) {
			if(!this.Table.ContainsKey(key)) {
				this.Table.Add(key, value);
				if(value is IRMAssetBundleAsyncHandler) {
					this.ABLoadList.Add(value as IRMAssetBundleAsyncHandler);
					this.SortABLoadList();
				}
			}
		}

		public void Remove(K key) {
			if(this.Table.ContainsKey(key)) {
				var value = this.Table[key];
				if(value is IRMAssetBundleAsyncHandler) {
					// The handler is disposed after it leaves the list, so any download it still
					// owns is closed.
					this.ABLoadList.Remove(value as IRMAssetBundleAsyncHandler);
				}
				value.Dispose();
				this.Table.Remove(key);
			}
		}

		public bool ContainsKey(K key) {
			return this.Table.ContainsKey(key);
		}

		public RMAsyncHandler<T> Get<T>(K key) where T : UnityEngine.Object {
			if(this.Table.ContainsKey(key)) {
				// Returns null both for a missing key and for a handler created with a different
				// asset type, because the as-cast fails.
				return this.Table[key] as RMAsyncHandler<T>;
			}
			return null;
		}

		public void Clear() {
			this.ABLoadList.Clear();
			foreach(var value in this.Table.Values) {
				value.Dispose();
			}
			this.Table.Clear();
		}

		private void SortABLoadList() {
			// Sorting by bundle name fixes the order in which IsDone polls the bundle handlers,
			// and so the order in which they start downloads or asset requests.
			ABLoadList.Sort((IRMAssetBundleAsyncHandler a, IRMAssetBundleAsyncHandler b) => {
				return a.AssetBundleName.CompareTo(b.AssetBundleName);
			});
		}
	}

	public interface IRMAsyncHandler : IDisposable {
		float Progress {
			get;
		}
		bool IsDone {
			get;
		}
	}

	public interface IRMAssetBundleAsyncHandler : IRMAsyncHandler {
		string AssetBundleName {
			get;
		}
	}

	public abstract class RMAsyncHandler<T> : IDisposable, IRMAsyncHandler where T : UnityEngine.Object {

		public bool IsLoadAll { get; protected set; }
		protected T AssetObject;
		protected T[] AssetObjects;

		protected RMAsyncHandler() {
		}

		public abstract bool IsDone { get; }
		public abstract float Progress { get; }

		/// <summary>
		/// The base version only drops the references to the results; it does not unload the
		/// objects.
		/// </summary>
		public virtual void Dispose() {
			this.Clear();
		}

		protected virtual void Clear() {
			this.AssetObject = null;
			this.AssetObjects = null;
		}

		public virtual T GetAsset() {
			return this.AssetObject;
		}

		public virtual T[] GetAssets() {
			return this.AssetObjects;
		}
	}

}
