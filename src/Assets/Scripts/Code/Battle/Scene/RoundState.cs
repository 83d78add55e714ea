/*
 * Keeps the client's view of the current battle round and refreshes it from server objects,
 * changing each field only when its key is present.
 */
using System;
using Sfs2X.Entities.Data;

namespace Battle
{
	public class RoundState
	{
		public enum WinStateType
		{
			Pending = 0,
			HasWon = 1,
			HasLost = 2
		}

		public int CurrentRoundId;

		public float MobSpinnerMultiplier;

		public WinStateType WinState;

		public DateTime RoundEndTime;

		public int RoundWindow;

		/// <summary>
		/// MobSpinnerMultiplier is not set here and starts at 0.
		/// </summary>
		public RoundState()
		{
			CurrentRoundId = 0;
			WinState = WinStateType.Pending;
			RoundEndTime = new DateTime();
			RoundWindow = 0;
		}

		/// <summary>
		/// Missing keys leave the previous values in place, and a null object changes nothing.
		/// </summary>
		public void Update(ISFSObject obj)
		{
			if (obj == null)
				return;

			if (obj.ContainsKey("roundId"))
			{
				int newRoundId = obj.GetInt("roundId");
				// let's assure ourselves the roundId is >= 0, it can't be negative.
				CurrentRoundId = (newRoundId > 0) ? newRoundId : 0;
			}
			if (obj.ContainsKey("mobSpinner"))
			{
				MobSpinnerMultiplier = obj.GetFloat("mobSpinner");
			}

			if (obj.ContainsKey("winState"))
			{
				WinState = (WinStateType)obj.GetInt("winState");
			}

			if (obj.ContainsKey("roundEndTime"))
				RoundEndTime = Utils.ParseServerTime(obj.GetUtfString("roundEndTime"), false);

			if (obj.ContainsKey("roundWindow"))
				RoundWindow = obj.GetInt("roundWindow");
		}
	}
}
