// Bundles on this machine: the files that hold a bundle under the Resources folders, and their size.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Bundles
{
	public static class BundleUtility
	{
		public static float GetApproxBundleSizeInMBs(BundleKey key)
		{
			long bytes = 0;
			foreach (string file in LocalFiles(key))
				bytes += new FileInfo(file).Length;
			return bytes / (1024f * 1024f);
		}

		// The files that hold a local bundle; none for missing art, which loads as a blank placeholder.
		public static IEnumerable<string> LocalFiles(BundleKey key)
		{
			if (key == null || !Directory.Exists(Application.dataPath))
				yield break;

			string relative = BundleManager.ResourcePath(key).Replace('/', Path.DirectorySeparatorChar);
			foreach (string folder in Directory.GetDirectories(Application.dataPath, "Resources", SearchOption.AllDirectories))
			{
				string dir = Path.GetDirectoryName(Path.Combine(folder, relative));
				if (!Directory.Exists(dir))
					continue;
				foreach (string file in Directory.GetFiles(dir, Path.GetFileName(relative) + ".*"))
					yield return file;
			}
		}
	}
}
