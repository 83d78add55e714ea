// The game's bundle manager. Where bundles come from is BundleSettings.Source: Local reads them from this machine, each bundle
// being the asset at Resources path "Bundles/<Type>/[<Subtype>/]<InnerKey>" (a view, a data file or art, missing art a blank
// placeholder), fetched through RequestManager's queue by the priority of the caller's request type; S3, the remote store,
// is not part of this build, so its downloads fail. Prefabs come back instantiated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Requests;
using UnityEngine;

namespace Bundles
{
	public class BundleManager : Singleton<BundleManager>
	{
		public enum BundleSourceType
		{
			S3,
			Local
		}

		private enum BundleState
		{
			Downloading,
			Downloaded,
			Failed
		}

		public const string ResourcesFolder = "Bundles";
		private const string UseUnityCachePrefKey = "BundleManager.UseUnityCache";

		/// <summary>
		/// Per-key state: an absent key was never requested or has been unloaded; Failed stops
		/// IsAssetDownloadedAndStartIfNeeded from retrying, though a direct StartDownload call
		/// starts it again.
		/// </summary>
		private readonly Dictionary<BundleKey, BundleState> bundles = new Dictionary<BundleKey, BundleState>();
		/// <summary>
		/// Keys whose state GetSingleAsset drops after one load, so the next request starts over.
		/// </summary>
		private readonly HashSet<BundleKey> clearAfterUse = new HashSet<BundleKey>();
		/// <summary>
		/// Set only by MarkAllBundlesCached, and consulted only when the source is not Local.
		/// </summary>
		private bool allBundlesCached;

		public bool IsInitialized { get; private set; }

		public bool UseUnityCache
		{
			// An unset preference reads as 1, so the cache is used by default.
			get { return PlayerPrefs.GetInt(UseUnityCachePrefKey, 1) != 0; }
			set { PlayerPrefs.SetInt(UseUnityCachePrefKey, value ? 1 : 0); }
		}

		public BundleSourceType Source { get { return BundleSettings.Instance.Source; } }

		private void Awake()
		{
			DontDestroyOnLoad(gameObject);
			IsInitialized = true;
		}

		public static string ResourcePath(BundleKey key)
		{
			// Key Npc, bob, subtype ICN gives "Bundles/Npc/ICN/bob"; the type part is the enum
			// member name.
			return ResourcesFolder + "/" + key.Type + "/" + (key.Subtype == null ? "" : key.Subtype + "/") + key.InnerKey;
		}

		#region Downloading
		public bool StartDownload(BundleKey key, RequestType type, bool downloadHighPriority = false, bool clearAfterUse = false)
		{
			if (key == null || string.IsNullOrEmpty(key.InnerKey))
			{
				Debug.LogError("[BUNDLE] Can't download a bundle without a key (request " + type + ")");
				return false;
			}

			// Registered even when the bundle is already present, so its next load through
			// GetSingleAsset unloads it.
			if (clearAfterUse)
				this.clearAfterUse.Add(key);
			if (IsAssetDownloadedOrDownloading(key))
				return true;

			if (Source == BundleSourceType.Local)
			{
				// Marked before the request exists, so callers polling in DownloadAndDo see it in
				// progress.
				bundles[key] = BundleState.Downloading;
				// Null when no file on this machine holds the bundle, as for missing art.
				string file = BundleUtility.LocalFiles(key).FirstOrDefault();
				Request request;
				// A queued request with the same key string is reused; only a finish handler is
				// added to it.
				if (!RequestManager.Instance.Queue.TryFind(key.ToString(), out request))
				{
					string url = new Uri(file ?? System.IO.Path.Combine(Application.dataPath, "Resources", ResourcePath(key))).AbsoluteUri;
					request = new Request(key.ToString(), () => new WWW(url), type, false);
					RequestManager.Instance.Queue.Add(request);
				}
				// A bundle with no file counts as Downloaded even when the request fails, so
				// loading later yields the placeholder or null instead of waiting forever.
				request.OnFinish += r => bundles[key] = r.IsOk || file == null ? BundleState.Downloaded : BundleState.Failed;
				return true;
			}

			// Any other source is marked Failed, so coroutines waiting on the key stop at once.
			bundles[key] = BundleState.Failed;
			Debug.LogError("[BUNDLE] Download of " + key + " failed: bundle source " + Source + " is not available, set BundleSettings source to Local");
			return false;
		}

		public bool IsAssetDownloaded(BundleKey key)
		{
			BundleState state;
			return key != null && bundles.TryGetValue(key, out state) && state == BundleState.Downloaded;
		}

		public bool IsAssetDownloadedOrDownloading(BundleKey key)
		{
			BundleState state;
			return key != null && bundles.TryGetValue(key, out state) && state != BundleState.Failed;
		}

		public bool IsAssetDownloadedAndStartIfNeeded(BundleKey key, RequestType type)
		{
			// A failed key is not retried here; this keeps returning false until a StartDownload
			// call succeeds.
			if (!IsAssetDownloadedOrDownloading(key) && !HasAssetDownloadFailed(key))
				StartDownload(key, type);
			return IsAssetDownloaded(key);
		}

		public bool HasAssetDownloadFailed(BundleKey key)
		{
			BundleState state;
			return key != null && bundles.TryGetValue(key, out state) && state == BundleState.Failed;
		}

		public float GetDownloadProgress(BundleKey key)
		{
			// No partial progress is tracked: 0 until the state is Downloaded, then 1.
			return IsAssetDownloaded(key) ? 1f : 0f;
		}

		// Local bundles are always on this machine.
		public bool IsBundleCached(BundleKey key)
		{
			// Otherwise both MarkAllBundlesCached and a finished download of this key are needed.
			return Source == BundleSourceType.Local || (allBundlesCached && IsAssetDownloaded(key));
		}

		// Reports (keys, approximate MBs) of the bundles not cached yet; false when that can't be found out.
		public bool GetUncachedContent(Action<List<BundleKey>, float> onDone, bool filterOnPlatform)
		{
			if (Source != BundleSourceType.Local && !allBundlesCached)
				return false;
			// Local bundles always report nothing uncached: an empty list and 0 MB.
			if (onDone != null)
				onDone(new List<BundleKey>(), 0f);
			return true;
		}

		public void MarkAllBundlesCached()
		{
			allBundlesCached = true;
		}

		// Local bundles ship with the build, so their version is the build's.
		public string CheckCurrentConfigVersion()
		{
			return Application.version;
		}

		public static void LogUnityCacheStatus()
		{
			if (!IsCreated)
			{
				Debug.Log("[BUNDLE.CACHE] Bundle manager not created");
				return;
			}
			BundleManager manager = Instance;
			Debug.Log("[BUNDLE.CACHE] Source=" + manager.Source + " useUnityCache=" + manager.UseUnityCache
				+ " allCached=" + manager.allBundlesCached + " loadedBundles=" + manager.bundles.Count);
		}
		#endregion

		#region Assets
		public T GetSingleAsset<T>(BundleKey key) where T : UnityEngine.Object
		{
			AssetBundle bundle;
			return GetSingleAsset<T>(key, out bundle);
		}

		// Textures, clips and other assets come back as they are; GameObjects and components are instantiated.
		// Local bundles are not AssetBundle files, so bundle is always null.
		public T GetSingleAsset<T>(BundleKey key, out AssetBundle bundle) where T : UnityEngine.Object
		{
			bundle = null;
			// A key still Downloading passes, because StartDownload returns true for it;
			// Resources.Load below is synchronous, so the load does not wait for the request.
			if (key == null || (!IsAssetDownloaded(key) && !StartDownload(key, RequestType.Default)))
				return null;

			Type type = typeof(T);
			string path = ResourcePath(key);
			UnityEngine.Object asset = Resources.Load(path, type);
			// Done before the null check, so a missing asset still has its state cleared.
			if (clearAfterUse.Remove(key))
				UnloadBundle(key);

			if (asset == null)
			{
				if (type == typeof(GameObject))
					return new GameObject(key.InnerKey) as T;
				Debug.LogWarning("[BUNDLE] Bundle " + key + " has no " + type.Name + " (Resources/" + path + ")");
				return null;
			}

			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
				return Instantiate((T)asset);
			return (T)asset;
		}

		public IEnumerator DownloadAndDo<T>(BundleKey key, Action<T> onDone, RequestType type = RequestType.Default, bool clearAfterUse = false) where T : UnityEngine.Object
		{
			T asset = null;
			if (key != null)
			{
				// Polls once a frame until the state is Downloaded or Failed; when the download
				// can't start there is no wait and onDone gets null.
				if (IsAssetDownloadedOrDownloading(key) || StartDownload(key, type, false, clearAfterUse))
					while (!IsAssetDownloaded(key) && !HasAssetDownloadFailed(key))
						yield return null;
				if (IsAssetDownloaded(key))
					asset = GetSingleAsset<T>(key);
			}

			if (onDone != null)
				onDone(asset);
		}

		public IEnumerator CacheAndDo(BundleKey key, Action onDone = null, RequestType requestType = RequestType.Default)
		{
			if (key != null)
			{
				// Same wait as DownloadAndDo, but nothing is loaded.
				if (IsAssetDownloadedOrDownloading(key) || StartDownload(key, requestType))
					while (!IsAssetDownloaded(key) && !HasAssetDownloadFailed(key))
						yield return null;
			}

			if (onDone != null)
				onDone();
		}

		public IEnumerator DownloadAndSetUITexture(UITexture texture, BundleKey key, bool clearAfterUse = false)
		{
			// Returns DownloadAndDo's enumerator, so the caller must run it with StartCoroutine;
			// the texture is checked for null because it can be destroyed while the download is
			// awaited.
			return DownloadAndDo<Texture2D>(key, t =>
			{
				if (texture != null && t != null)
					texture.mainTexture = t;
			}, RequestType.UITextureBundleDefault, clearAfterUse);
		}

		public void UnloadBundle(BundleKey key)
		{
			// With its state removed, the next request for this key starts a new download.
			if (key != null)
				bundles.Remove(key);
		}

		public void UnloadAllBundles()
		{
			bundles.Clear();
			// Pending clear-after-use marks are dropped as well, since their states are already
			// gone.
			clearAfterUse.Clear();
		}
		#endregion
	}
}
