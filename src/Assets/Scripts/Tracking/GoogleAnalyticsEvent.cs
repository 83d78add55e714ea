/*
 * Holds an analytics event path, an optional value and log text; the constructor throws
 * ArgumentNullException for a null or empty path.
 */
using System;

namespace Tracking
{
	public class GAEvent
	{
		readonly string idPath;
		readonly float? value;

		public readonly string Log;

		public GAEvent(string idPath, float? value, string log)
		{
			if (string.IsNullOrEmpty(idPath)) throw new ArgumentNullException("idPath");

			this.idPath = idPath;
			this.value = value;
			this.Log = log;
		}

		public void Fire() { }
	}
}
