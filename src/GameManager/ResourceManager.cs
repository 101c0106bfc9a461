/*
 * A lazily created MonoBehaviour singleton that survives scene loads and loads assets from the
 * asset bundles listed in a downloaded catalog. It falls back to Resources when an asset is not in
 * the catalog or its bundle cannot be obtained. A coroutine fetches the catalog and saves it to
 * PlayerPrefs, and Init reads it back from there. PreCatalogData holds the catalog used before, so
 * bundles that are unchanged and already cached can be skipped. Preloads and background downloads
 * fill the Unity cache, the loaders hand each bundle they use to the ABPool, and Update ticks the
 * pool's timed clear and retires finished downloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GameManager {
	public class ResourceManager : MonoBehaviour {

		private static ResourceManager SingletonInstance = null;

		protected string ResourceLoadBase;
		protected ABPool AssetBundlePool;
		protected ABCatalog CatalogData;
		/// <summary>
		/// The catalog in effect before the latest download, used to decide whether an entry may be
		/// skipped when its version is already cached.
		/// </summary>
		protected ABCatalog PreCatalogData;
		private static GameObject SingletonInstanceOwner = null;
		/// <summary>
		/// Keyed by asset bundle name, so StartDownload never runs two downloads of one bundle.
		/// ProceedDownload removes entries as they finish.
		/// </summary>
		protected Dictionary<string, WWW> DownloadingTable;
		public ResourceManager() {
			this.CatalogData = new ABCatalog();
			this.PreCatalogData = new ABCatalog();
			this.AssetBundlePool = new ABPool();
			this.ResourceLoadBase = Define.Server.Info.ResourceLoadBase;
			this.DownloadingTable = new Dictionary<string, WWW>();
		}

		public static ResourceManager Instance {
			get {
				if(SingletonInstance == null) {
					// The owner object is stored before AddComponent runs, so Awake, which runs
					// inside AddComponent, can resolve Instance to the component being added.
					if(SingletonInstanceOwner == null) {
						SingletonInstanceOwner = new GameObject("ResourceManagerOwner");
						SingletonInstanceOwner.AddComponent<ResourceManager>();
					}
					SingletonInstance = SingletonInstanceOwner.GetComponent<ResourceManager>();
				}
				return SingletonInstance;
			}
		}

		private void Awake() {
			Debug.Log("ResourceManager.Awake");
			// For the component created by Instance this comparison holds, because GetComponent
			// already returns it during Awake. Any other ResourceManager is destroyed.
			if(this != Instance) {
				Destroy(this);
				return;
			}
			DontDestroyOnLoad(this.gameObject);
		}

		void Start() {

		}

		void Update() {
			this.AssetBundlePool.Update();
			this.ProceedDownload();
		}

		public float CatalogLoadProgress { get; protected set; }

		public bool IsFinishCatalogLoad { get; private set; }
		public bool IsCatalogLoadFailure { get; private set; }
		/// <summary>
		/// Catalogのロードを実行する。
		/// </summary>
		public void StartLoadCatalog() {
			// Each call starts a new coroutine. AssetBundleAsyncHandler calls this after its first
			// download error.
			this.StartCoroutine(this.ExecLoadCatalog());
		}

		public void Init() {
			Debug.Log("ResourceManager Init");
			try {
				string lastData = PlayerPrefs.GetString(Define.DataKey.ResouceManagerData.LastCatalog);
				this.CatalogData.Read(lastData);
			} catch(Exception e) {
				Debug.LogError("Catalog Resume Failed. :" + e.ToString());
				// If reading the saved catalog throws, a fresh ABCatalog replaces the partly read
				// one.
				this.CatalogData = new ABCatalog();
			}
		}

		protected IEnumerator ExecLoadCatalog() {
			this.IsCatalogLoadFailure = false;

			this.IsFinishCatalogLoad = false;

			// The current time in the query string makes each request URL differ, so a cached HTTP
			// response is not reused.
			var CatalogUrl = this.ResourceLoadBase + "catalog.txt?time=" + Utils.TimeUtil.CurrentTime();
			using(WWW www = new WWW(CatalogUrl)) {

				while(!www.isDone) {
					this.CatalogLoadProgress = www.progress;
					yield return null;
				}
				this.CatalogLoadProgress = 1;

				// On failure the previous catalog stays in place and IsFinishCatalogLoad stays
				// false. Waiters check IsCatalogLoadFailure instead.
				if(!string.IsNullOrEmpty(www.error)) {
					Debug.LogError("WWW download had an error:" + www.error);
					this.IsCatalogLoadFailure = true;
					yield break;
				}
				// The old catalog becomes PreCatalogData so later skip checks compare entries
				// against it.
				this.PreCatalogData = this.CatalogData;
				this.CatalogData = new ABCatalog();
				this.CatalogData.Read(www.text);
				// This saved CSV is what Init reads back.
				PlayerPrefs.SetString(Define.DataKey.ResouceManagerData.LastCatalog, this.CatalogData.ToCsv());
			}
			this.IsFinishCatalogLoad = true;
		}

		//
		// PreLoader
		//

		public float PreLoadProgress { get; protected set; }
		public bool IsFinishPreLoad { get; protected set; }
		public bool IsPreLoadFailure { get; protected set; }
		public void StartPreLoad() {
			this.StartCoroutine(this.ExecPreLoad());
		}

		protected IEnumerator ExecPreLoad() {
			Debug.Log("Start PreLoad");
			this.IsPreLoadFailure = false;
			this.IsFinishPreLoad = false;
			this.PreLoadProgress = 0;

			// Waits until the cache is ready before calling the Caching APIs.
			while(!Caching.ready) {
				yield return null;
			}

			float totalProgress = 0;
			List<ABFileInfo> preloadList = this.CatalogData.CreatePreLoadList();
			// If the list is empty the loop never divides by this count and progress goes straight
			// to 1.
			float progressBase = preloadList.Count;

			foreach(var fi in preloadList) {
				var BundleURL = this.ResourceLoadBase + fi.AssetBundleFileName;
				Debug.Log("loading:" + BundleURL);
				// The skip still counts as one finished file for progress.
				if(!this.PreCatalogData.CheckChanged(fi) && Caching.IsVersionCached(BundleURL, fi.Version)) {
					Debug.Log("no change and has cache, skiped.");
					Caching.MarkAsUsed(BundleURL, fi.Version);
					totalProgress += 1f;
					continue;
				}

				using(WWW www = WWW.LoadFromCacheOrDownload(BundleURL, fi.Version, fi.CRC)) {
					// The WWW progress rises during the download and then starts again from a
					// lower value while caching. The first drop switches to the caching half.
					// Example with 4 files, 1 done: a download at 0.8 maps to 0.4, giving
					// (1+0.4)/4 = 0.35. After it drops to 0.2, the value maps to (0.2+1)*0.5 =
					// 0.6, giving 0.4.
					var currentProgress = -1f;
					var cachingStep = false;

					while(!www.isDone) {
						var progress = www.progress;
						if(!cachingStep && currentProgress > progress) {
							cachingStep = true;
						}
						currentProgress = progress;
						if(cachingStep) {
							progress += 1;
						}
						progress *= 0.5f;
						this.PreLoadProgress = (totalProgress + progress) / progressBase;
						yield return null;
					}

					if(!string.IsNullOrEmpty(www.error)) {
						Debug.LogError("WWW download had an error:" + www.error);
						// One failed file ends the preload. Later files are not tried and
						// IsFinishPreLoad stays false.
						this.IsPreLoadFailure = true;
						yield break;
					}
				}
				Debug.Log("loaded.");
				totalProgress += 1f;
				this.PreLoadProgress = totalProgress / progressBase;
			}

			while(!Caching.ready) {
				yield return null;
			}

			// The current catalog is read into PreCatalogData, so later checks compare against the
			// catalog the preload just cached.
			this.PreCatalogData.Read(this.CatalogData.ToCsv());

			this.PreLoadProgress = 1;
			this.IsFinishPreLoad = true;
			Debug.Log("Finish PreLoad");
		}

		/// <summary>
		/// Looks the name up as an asset first, then as a bundle. The download runs in the
		/// background with no handler; ProceedDownload disposes it when it is done.
		/// </summary>
		public void StartDownload(string targetName) {

			ABFileInfo fileInfo = this.CatalogData.GetFileInfoFromAssetName(targetName);
			if(null == fileInfo) {
				fileInfo = this.CatalogData.GetFileInfoFromAssetBundleName(targetName);
			}

			if(null == fileInfo) {
				Debug.LogWarning(targetName + " is not item of CatalogData.");
				return;
			}

			var BundleURL = this.ResourceLoadBase + fileInfo.AssetBundleFileName;

			if(!this.PreCatalogData.CheckChanged(fileInfo) && Caching.IsVersionCached(BundleURL, fileInfo.Version)) {
				return;
			}
			var table = this.DownloadingTable;
			if(!table.ContainsKey(fileInfo.AssetBundleName)) {
				var www = WWW.LoadFromCacheOrDownload(BundleURL, fileInfo.Version, fileInfo.CRC);
				table.Add(fileInfo.AssetBundleName, www);
			}
		}
		protected void ProceedDownload() {
			if(this.IsDownloading) {
				// The keys are copied because entries are removed from the dictionary inside the
				// loop.
				var collection = new List<string>(this.DownloadingTable.Keys);
				foreach(var v in collection) {
					// An entry is retired only when its download is done and the cache is ready.
					if(this.DownloadingTable[v].isDone && Caching.ready) {
						this.DownloadingTable[v].Dispose();
						this.DownloadingTable.Remove(v);
					}
				}
			}

		}
		public bool IsDownloading {
			get {
				return this.DownloadingTable.Count > 0;
			}
		}

		public void SetLoadPool(string assetBundleName, AssetBundle target) {
			AssetBundlePool.Set(assetBundleName, target);
		}
		public AssetBundle GetLoadPool(string assetBundleName) {
			return AssetBundlePool.Get(assetBundleName);
		}
		public void ClearLoadPool() {
			AssetBundlePool.Clear();
		}

		public void UnloadAsset(UnityEngine.Object assetToUnload) {
			// ロードしていたAssetBundleのポインタは開放しない
			Resources.UnloadAsset(assetToUnload);
		}

		public AsyncOperation UnloadUnusedAssets() {
			// Pooled bundles are unloaded with Unload(false) first, so objects already loaded from
			// them stay loaded until Unity frees the unused ones.
			this.ClearLoadPool();
			return Resources.UnloadUnusedAssets();
		}

		public bool CheckIsAssetBundle(string assetName) {
			ABFileInfo fileInfo = this.CatalogData.GetFileInfoFromAssetName(assetName);
			if(null == fileInfo) {
				fileInfo = this.CatalogData.GetFileInfoFromAssetBundleName(assetName);
			}
			return ! (null == fileInfo);
		}

		/// <summary>
		/// The catalog is searched by file name only, while the Resources fallback uses the full
		/// path. Example: for "Chara/Hero" the catalog lookup uses "Hero" and the fallback calls
		/// Resources.Load("Chara/Hero"). The bundle comes from the pool, or from the cache only
		/// when that exact version is already cached.
		/// </summary>
		public T LoadAsset<T>(string assetName) where T : UnityEngine.Object {

			T asset = null;
			bool isDefaultLoad = true;
			var fileName = Path.GetFileName(assetName);
			ABFileInfo fi = this.CatalogData.GetFileInfoFromAssetName(fileName);
			if(null != fi) {
				AssetBundle bundle = this.GetLoadPool(fi.AssetBundleName);
				if(null == bundle) {
					var BundleURL = this.ResourceLoadBase + fi.AssetBundleFileName;
					// Because the version must already be cached, this synchronous path does not
					// start a network download.
					if(Caching.IsVersionCached(BundleURL, fi.Version)) {
						WWW www = WWW.LoadFromCacheOrDownload(BundleURL, fi.Version);

						if(www.error != null) {
							Debug.LogError("WWW download had an error:" + www.error);
						}
						bundle = www.assetBundle;
						www.Dispose();
					}
				}
				if(null != bundle) {
					asset = bundle.LoadAsset<T>(fileName);
					// A bundle that came from the pool is already in it, so Set only renames it
					// and resets the pool's clear deadline.
					this.SetLoadPool(fi.AssetBundleName, bundle);
					isDefaultLoad = false;
				} else {
					Debug.LogWarning("AssetBundle Load failed. fallback to Resouces!");
				}
			}

			if(isDefaultLoad) {
				asset = Resources.Load<T>(assetName);
			}
			return asset;
		}

		/// <summary>
		/// A target found as an asset name is loaded with its sub-assets, and one found as a bundle
		/// name loads every T in that bundle.
		/// </summary>
		public T[] LoadAllAssets<T>(string targetName) where T : UnityEngine.Object {
			T[] assets = null;
			bool isDefaultLoad = true;
			var fileName = Path.GetFileName(targetName);
			string assetName = null;
			ABFileInfo fi = this.CatalogData.GetFileInfoFromAssetName(fileName);
			if(null != fi) {
				assetName = fileName;
			} else {
				fi = this.CatalogData.GetFileInfoFromAssetBundleName(fileName);
			}

			if(null != fi) {
				AssetBundle bundle = this.GetLoadPool(fi.AssetBundleName);
				if(null == bundle) {
					var BundleURL = this.ResourceLoadBase + fi.AssetBundleFileName;
					if(Caching.IsVersionCached(BundleURL, fi.Version)) {
						WWW www = WWW.LoadFromCacheOrDownload(BundleURL, fi.Version);

						if(www.error != null) {
							Debug.LogError("WWW download had an error:" + www.error);
						}
						bundle = www.assetBundle;
						www.Dispose();
						www = null;
					}
				}
				if(null != bundle) {
					isDefaultLoad = false;
					if(null != assetName) {
						assets = bundle.LoadAssetWithSubAssets<T>(assetName);
					} else {
						assets = bundle.LoadAllAssets<T>();
					}
					this.SetLoadPool(fi.AssetBundleName, bundle);
				} else {
					Debug.LogWarning("AssetBundle Load failed. fallback to Resouces!");
				}
			}

			if(isDefaultLoad) {
				assets = Resources.LoadAll<T>(targetName);
			}
			return assets;
		}

		/// <summary>
		/// With a pooled bundle, the handler starts the asset request at once. Otherwise it is
		/// given a starter that it calls when it needs to download. With noCache the starter uses a
		/// plain WWW that does not go through the Unity cache.
		/// </summary>
		public RMAsyncHandler<T> LoadAssetAsync<T>(string assetName, bool noCache = false) where T : UnityEngine.Object {
			var fileName = Path.GetFileName(assetName);
			RMAsyncHandler<T> asyncHandler = null;
			ABFileInfo fi = this.CatalogData.GetFileInfoFromAssetName(fileName);
			if(null != fi) {
				AssetBundle assetBundle = this.GetLoadPool(fi.AssetBundleName);
				if(null == assetBundle) {
					string BundleURL = this.ResourceLoadBase + fi.AssetBundleFileName;
					asyncHandler = new AssetBundleAsyncHandler<T>(fi.AssetBundleName, () => {
						if(noCache) {
							return new WWW(BundleURL);
						}
						// Re-reading the entry when the download starts means a retry after a
						// catalog reload uses the new version and CRC. The URL, built earlier,
						// stays the same.
						fi = this.CatalogData.GetFileInfoFromAssetBundleName(fi.AssetBundleName);
						return WWW.LoadFromCacheOrDownload(BundleURL, fi.Version, fi.CRC);
					}, fileName);
				} else {
					asyncHandler = new AssetBundleAsyncHandler<T>(assetBundle, fileName);
				}
			} else {
				// Names not in the catalog load through Resources.LoadAsync with the full path.
				asyncHandler = new ResourceAsyncHandler<T>(Resources.LoadAsync<T>(assetName));
			}

			return asyncHandler;
		}

		public RMAsyncHandler<T> LoadAllAssetsAsync<T>(string targetName, bool noCache = false) where T : UnityEngine.Object {
			RMAsyncHandler<T> asyncHandler = null;
			var fileName = Path.GetFileName(targetName);

			string assetName = null;
			ABFileInfo fi = this.CatalogData.GetFileInfoFromAssetName(fileName);
			if(null != fi) {
				assetName = fileName;
			} else {
				fi = this.CatalogData.GetFileInfoFromAssetBundleName(fileName);
			}

			if(null != fi) {
				AssetBundle assetBundle = this.GetLoadPool(fi.AssetBundleName);
				if(null == assetBundle) {
					string BundleURL = this.ResourceLoadBase + fi.AssetBundleFileName;
					asyncHandler = new AssetBundleAsyncHandler<T>(fi.AssetBundleName, () => {
						if(noCache) {
							return
								new WWW(BundleURL);
						}
						// Same re-read as in LoadAssetAsync, so a retried download takes the
						// reloaded catalog's version and CRC.
						fi = this.CatalogData.GetFileInfoFromAssetBundleName(fi.AssetBundleName);
						return WWW.LoadFromCacheOrDownload(BundleURL, fi.Version, fi.CRC);
					}, assetName, true);
				} else {
					asyncHandler = new AssetBundleAsyncHandler<T>(assetBundle, assetName, true);
				}
			} else {
				// Resources.LoadAll runs synchronously here, and its result is wrapped in a
				// handler that is already finished.
				asyncHandler = new ResourceAsyncHandler<T>(Resources.LoadAll<T>(targetName));
			}
			return asyncHandler;
		}
	}
}
