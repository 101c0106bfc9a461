/*
 * Provides two handlers that finish a load either from Resources or from an asset bundle, both
 * reporting progress and completion through polling. The Resources handler either wraps a
 * ResourceRequest or is built already finished around assets loaded synchronously. The asset
 * bundle handler moves through its steps on reads of IsDone: it takes the bundle from the
 * ResourceManager pool or starts a download through the supplied starter, waits for it, pools the
 * bundle, then starts the asset request. A failed download triggers one catalog reload and one
 * retry. A static set of bundle names being downloaded, kept separately for each asset type T,
 * stops two handlers from downloading the same bundle at the same time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace GameManager {

	public partial class ResourceAsyncHandler<T> : RMAsyncHandler<T> where T : UnityEngine.Object {

		protected ResourceRequest Requester;
		private bool IsFinish;

		public ResourceAsyncHandler(ResourceRequest asyncReqester) {
			// Clear runs first so IsFinish and Requester start reset before each constructor fills
			// in its own state.
			this.Clear();
			this.Requester = asyncReqester;
			this.IsLoadAll = false;
		}
		public ResourceAsyncHandler(T[] assets) {
			this.Clear();
			AssetObjects = assets;
			this.IsLoadAll = true;
			this.IsFinish = true;
		}
		public ResourceAsyncHandler(T asset) {
			this.Clear();
			this.AssetObject = asset;
			this.IsLoadAll = false;
			this.IsFinish = true;
		}

		public override bool IsDone {
			get {
				if(this.IsFinish) {
					return true;
				}
				// With no requester and no finished result, the handler counts as done at once.
				bool isDone = true;
				if(null != Requester) {
					isDone = Requester.isDone;
				}
				if(isDone) {
					SetResultAssetOnFinish();
				}
				return isDone;
			}
		}

		public override float Progress {
			get {
				// Reading Progress reads IsDone, so polling progress can also complete the load.
				if(this.IsDone) {
					return 1;
				}
				if(null != this.Requester) {
					return this.Requester.progress;
				}
				return 0;
			}
		}

		protected override void Clear() {
			this.IsFinish = false;
			this.Requester = null;
			base.Clear();
		}
	}

	public partial class AssetBundleAsyncHandler<T> : RMAsyncHandler<T>, IRMAssetBundleAsyncHandler where T : UnityEngine.Object {

		protected AssetBundleRequest Requester;
		private WWW WWWLoader;

		private string LoadAssetName;
		private AssetBundle AsyncLoadBundle;
		private string TargetAssetBundleName;
		/// <summary>
		/// Called only when the bundle is not in the pool and no other handler of the same T has
		/// its name marked as loading.
		/// </summary>
		private Func<WWW> WWWStarterFunc;
		private bool IsFinish;
		/// <summary>
		/// Set after the first download error. The Finished flag is set once the catalog reload has
		/// ended and the load has been attempted again.
		/// </summary>
		private bool IsCatarlogReDownload = false;
		private bool IsCatarlogReDownloadFinished = false;


		public AssetBundleAsyncHandler(string assetBundleName, Func<WWW> wwwStarter, string assetName = null, bool loadAll = false) {
			this.Clear();
			this.WWWStarterFunc = wwwStarter;
			this.LoadAssetName = assetName;
			this.IsLoadAll = loadAll;
			this.TargetAssetBundleName = assetBundleName;
			// If another handler is already downloading this bundle, nothing starts here, and
			// IsDone keeps retrying through its TargetAssetBundleName branch.
			HandleWWWLoadStartOrGetPool();
		}

		/// <summary>
		/// Used when the bundle is already loaded. AssetBundleName then falls back to the bundle's
		/// own name, which ABPool.Set assigned.
		/// </summary>
		public AssetBundleAsyncHandler(AssetBundle assetBundle, string assetName = null, bool loadAll = false) {
			this.Clear();
			this.LoadAssetName = assetName;
			this.IsLoadAll = loadAll;
			this.AsyncLoadBundle = assetBundle;
			this.ExecAsyncLoadFromAssetBundle();
		}

		private static HashSet<string> LoadingAssetBundleNameTable = new HashSet<string>();
		private static bool CheckLoading(string assetBundleName) {
			// ロード中ならtrue
			return AssetBundleAsyncHandler<T>.LoadingAssetBundleNameTable.Contains(assetBundleName);
		}

		public string AssetBundleName {
			get {
				if(null != this.TargetAssetBundleName) {
					return this.TargetAssetBundleName;
				}
				if(null != AsyncLoadBundle) {
					return AsyncLoadBundle.name;
				}
				return string.Empty;
			}
		}

		public override float Progress {
			get {
				if(this.IsDone) {
					return 1;
				}
				if(null != this.Requester) {
					// The download fills the first half of the range and the asset request fills
					// the second. Example: a WWW progress of 0.6 reports 0.3, and a request
					// progress of 0.6 reports (0.6+1)/2 = 0.8.
					return (this.Requester.progress + 1) / 2;
				}
				if(null != this.WWWLoader) {
					return (this.WWWLoader.progress) / 2;
				}
				return 0;
			}
		}

		public override bool IsDone {
			get {
				if(this.IsFinish) {
					return true;
				}
				bool isDone = true;
				// The branch order follows the steps: an existing requester means the bundle is
				// already in hand and only the asset request remains.
				if(null != this.Requester) {
					isDone = this.Requester.isDone;
				} else if(null != this.WWWLoader) {
					if(this.WWWLoader.isDone) {
						isDone = MoveNextStepAfterWwwLoad();

					} else {
						isDone = false;
					}
				} else if(this.IsCatarlogReDownload && !this.IsCatarlogReDownloadFinished) {
					isDone = false;
					if(ResourceManager.Instance.IsFinishCatalogLoad || ResourceManager.Instance.IsCatalogLoadFailure) {
						isDone = HandleWWWLoadStartOrGetPool();
						IsCatarlogReDownloadFinished = true;
					}
				} else if(null != this.TargetAssetBundleName) {
					isDone = HandleWWWLoadStartOrGetPool();
				}

				if(isDone) {
					SetResultAssetOnFinish();
				}
				return isDone;
			}
		}

		private bool MoveNextStepAfterWwwLoad() {
			// The first error triggers one catalog reload and retry (with the old catalog if the
			// reload fails); a second error releases the download and throws from IsDone.
			if(WWWLoader.error != null) {
				if(!this.IsCatarlogReDownload) {
					Debug.LogWarning("Load Error, Retry : " + this.WWWLoader.error);
					this.IsCatarlogReDownload = true;
					this.IsCatarlogReDownloadFinished = false;
					ResourceManager.Instance.StartLoadCatalog();
					this.CloseWWWLoading();
					return false;
				}
				var error = this.WWWLoader.error;
				this.CloseWWWLoading();
				throw new ArgumentException("Retry Failed, Give up : " + error);
			}
			// The WWW is closed, which also unmarks the bundle name, before the bundle is pooled.
			// This lets a waiting handler find the bundle through GetLoadPool on its next poll.
			this.AsyncLoadBundle = this.WWWLoader.assetBundle;
			this.CloseWWWLoading();
			ResourceManager.Instance.SetLoadPool(this.TargetAssetBundleName, this.AsyncLoadBundle);
			return this.ExecAsyncLoadFromAssetBundle();
		}

		private void CloseWWWLoading() {
			if(null != this.WWWLoader) {
				this.WWWLoader.Dispose();
				this.WWWLoader = null;
			}
			if(null != this.TargetAssetBundleName) {
				AssetBundleAsyncHandler<T>.LoadingAssetBundleNameTable.Remove(this.TargetAssetBundleName);
			}

		}

		/// <summary>
		/// Returns true only when a bundle was obtained and its asset request finished at once. It
		/// returns false when a download was started or another handler is already downloading the
		/// bundle.
		/// </summary>
		private bool HandleWWWLoadStartOrGetPool() {
			var isDone = false;
			if(null == this.AsyncLoadBundle) {
				this.AsyncLoadBundle = ResourceManager.Instance.GetLoadPool(this.TargetAssetBundleName);
			}
			if(null != this.AsyncLoadBundle) {
				isDone = this.ExecAsyncLoadFromAssetBundle();
			} else if(null != WWWStarterFunc && !AssetBundleAsyncHandler<T>.CheckLoading(this.TargetAssetBundleName)) {
				AssetBundleAsyncHandler<T>.LoadingAssetBundleNameTable.Add(this.TargetAssetBundleName);
				this.WWWLoader = WWWStarterFunc();
			}
			return isDone;
		}


		private bool ExecAsyncLoadFromAssetBundle() {
			// A load-all with a name loads that asset with its sub-assets, a load-all without a
			// name loads every T in the bundle, and otherwise a single asset is loaded by name.
			if(this.IsLoadAll) {
				if(null != this.LoadAssetName) {
					this.Requester = this.AsyncLoadBundle.LoadAssetWithSubAssetsAsync<T>(this.LoadAssetName);
				} else {
					this.Requester = this.AsyncLoadBundle.LoadAllAssetsAsync<T>();
				}
			} else {
				this.Requester = this.AsyncLoadBundle.LoadAssetAsync<T>(this.LoadAssetName);
			}

			return this.Requester.isDone;
		}

		public override void Dispose() {
			// The download is closed first so the bundle name is not left marked as loading.
			CloseWWWLoading();
			base.Dispose();
		}

		protected override void Clear() {
			// Closing the download here, before TargetAssetBundleName is cleared, lets the loading
			// mark still be found and removed.
			this.CloseWWWLoading();
			this.TargetAssetBundleName = null;
			this.IsFinish = false;
			this.WWWStarterFunc = null;
			this.AsyncLoadBundle = null;
			this.LoadAssetName = null;
			this.WWWLoader = null;
			this.Requester = null;
			base.Clear();
		}
	}
}
