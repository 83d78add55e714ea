/*
 * Adds one item through ItemManager and requests three chapter unlocks over the given connection,
 * discarding each response; a null connection does nothing.
 */
using Item;
using Requests;
using Sfs2X;
using UnityEngine;

namespace ResistanceAcademy
{
	public static class UnlockResistanceAcademyDebug
	{

		public static void Unlock(SmartFox sf)
		{
			if (sf == null)
			{
				return;
			}

			ItemManager.Instance.AddItem("ITM_ZepplinRadio", 1);

			TAExtensionRequestUtility.UnlockRAChapter(sf, (r) => { }, "RA_NML_CH01");
			TAExtensionRequestUtility.UnlockRAChapter(sf, (r) => { }, "RA_NML_CH02");
			TAExtensionRequestUtility.UnlockRAChapter(sf, (r) => { }, "RA_NML_CH03");

		}
	}
}
