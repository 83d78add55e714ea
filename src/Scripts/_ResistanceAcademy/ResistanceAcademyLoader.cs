using System.Collections.Generic;
using System;
using System.Collections;

namespace ResistanceAcademy
{
	/// <summary>
	/// Caches server data per chapter key. Results arrive through callbacks, so callers poll the
	/// TryGet methods.
	/// </summary>
	public class ResistanceAcademyLoader
	{
		List<ChapterDefinition> unlockedChapters;
		Dictionary<string, ChapterData> chapters;

		public ResistanceAcademyLoader()
		{
			chapters = new Dictionary<string, ChapterData>();
		}

		#region Get unlocked chapters

		public void LoadUnlockedChapterDefinitions(bool forced = false)
		{
			// Already loaded
			if (unlockedChapters != null && !forced)
				return;

			TAExtensionRequestUtility.GetUnlockedRAChapterKeys(
				Singleton<GameCore>.Instance.SmartFox,
				(List<ChapterDefinition> chapters) => {
					int chapterCount = 0;

					if (chapters != null)
						chapterCount = chapters.Count;

					// A null reply is stored as it is, so TryGetUnlockedChapterDefinitions keeps
					// returning false and the next call requests the list again.
					unlockedChapters = chapters;

					UnityEngine.Debug.Log("[RES.OVERWATCH] Retrieved " + chapterCount + " unlocked chapter(s) from server");
				}
			);
		}

		public bool TryGetUnlockedChapterDefinitions(out IEnumerable<ChapterDefinition> chapters)
		{
			chapters = unlockedChapters;
			return chapters != null;
		}

		#endregion

		#region Get chapter

		public void LoadChapter(string chapterKey, bool forced = false)
		{
			if (String.IsNullOrEmpty(chapterKey))
				return;

			// Reuse already loaded chapters
			bool reloading = chapters.ContainsKey(chapterKey);
			if (reloading && !forced)
				return;

			// If we are re-loading data, set the value to null, so some other system doesn't
			// try to start a coroutine to wait for it.
			if (reloading)
				chapters[chapterKey] = null;

			// Get chapter data from the server
			TAExtensionRequestUtility.GetRAChapterData(
				Singleton<GameCore>.Instance.SmartFox,
				(ChapterData data) => {
					if (data == null || data.ChapterDefinition == null)
						return;

					// Stored under the key in the returned definition, not under the requested
					// one. A failed or empty reply stores nothing.
					chapters[data.ChapterDefinition.Key] = data;
				},
				chapterKey
			);
		}

		/// <summary>
		/// Returns true with null data for an empty key or while a forced reload is pending. It
		/// returns false until a reply for the key has been stored.
		/// </summary>
		public bool TryGetLoadedChapter(string chapterKey, out ChapterData chapterData)
		{
			chapterData = null;

			// Empty key is pass through
			if (String.IsNullOrEmpty(chapterKey))
				return true;

			// Chapter not found
			if (!chapters.ContainsKey(chapterKey))
				return false;


			// Chapter found
			chapterData = chapters[chapterKey];
			return true;
		}

		#endregion
	}
}
