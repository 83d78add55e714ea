/*
 * Groups the combatants involved in one move: the acting combatant, its party, the primary
 * opponent and the opposing party. Null parties become empty lists. All joins both parties so that
 * TryFind can locate any hit combatant by Id.
 */
using System.Collections.Generic;

namespace Battle
{
	public struct MoveCombatants
	{
		private List<CombatantViewController> all;

		public readonly CombatantViewController Self;

		public readonly IEnumerable<CombatantViewController> SelfParty;

		public readonly CombatantViewController Other;

		public readonly IEnumerable<CombatantViewController> OtherParty;

		public IEnumerable<CombatantViewController> All
		{
			get { return all; }
		}

		public MoveCombatants(CombatantViewController self, IEnumerable<CombatantViewController> selfParty, CombatantViewController other, IEnumerable<CombatantViewController> otherParty)
		{
			Self = self;
			SelfParty = selfParty ?? new List<CombatantViewController>();
			Other = other;
			OtherParty = otherParty ?? new List<CombatantViewController>();

			// Self and Other are not added separately, so TryFind finds them only if they appear
			// in a party.
			all = new List<CombatantViewController>(SelfParty);
			all.AddRange(OtherParty);
		}

		public bool TryFind(int combatantId, out CombatantViewController controller)
		{
			// Returns the first controller whose Id matches, or false with a null controller.
			controller = all.Find(c => c.Id == combatantId);
			return controller != null;
		}

		public CombatantViewController Get(Target.PartyType partyType)
		{
			// Any party type other than Self maps to the opposing side.
			if (partyType != Target.PartyType.Self)
			{
				return Other;
			}

			return Self;
		}

		public IEnumerable<CombatantViewController> GetParty(Target.PartyType party)
		{
			if (party != Target.PartyType.Self)
			{
				return OtherParty;
			}

			return SelfParty;
		}
	}
}
