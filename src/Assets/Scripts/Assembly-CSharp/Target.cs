using UnityEngine;

namespace Battle
{
	public struct Target
	{
		//we dont intend to use this at the moment which means it is primarily used to identify on whose turn
		//who should be targetted. i.e. "can be self or other". We however should stick to "other" instead of self
		//as well.
		public enum PartyType
		{
			/// <summary>
			/// These are bit flags, so All is Self | Other (3) and can be tested with a bitwise
			/// AND.
			/// </summary>
			Self = 1 << 0,
			Other = 1 << 1,
			All = Self | Other
		}

		//Numerical calculations are based on specific numbers for now in AddStuses
		//Should the logic have a provision to set to all npcs, there is no provision for that inside status effect
		//as well
		public enum PartyMemberType
		{
			Primary = 1 << 0,
			Secondary = 1 << 1,
			All = Primary | Secondary
		}

		public readonly PartyType Party;
		public readonly PartyMemberType PartyMember;

		public Target(PartyType party, PartyMemberType partyMember)
		{
			this.Party = party;
			this.PartyMember = partyMember;
		}

		public override string ToString()
		{
			// Produces "Party:Member", such as "Other:Primary", which is the form FromString reads
			// back.
			return string.Format("{0}:{1}", Party.ToString(), PartyMember);
		}

		//based on a string in server.
		public static Target FromString(string s)
		{
			if (string.IsNullOrEmpty(s))
				return Target.Default();

			// The string is split at the first colon only, so any further colons stay in the
			// member part. A string with no colon falls back to Other:Primary.
			string[] parts = s.Split(new char[] { ':' }, 2);

			if (parts == null || parts.Length != 2)
				return Target.Default();

			PartyType partyType = StringUtil.ParseEnum<PartyType>(parts[0]);

			PartyMemberType partyMemberType = StringUtil.ParseEnum<PartyMemberType>(parts[1]);

			return new Target(partyType, partyMemberType);
		}

		//Utility method to get a defult target in case battledancer is weird or initialisation missed
		public static Target Default()
		{
			return new Target(PartyType.Other, PartyMemberType.Primary);
		}
	}
}
