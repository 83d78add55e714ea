/*
 * Wraps a single integer damage amount parsed from text.
 */
namespace Battle
{
	public struct Damage
	{
		public readonly int Amount;

		public Damage(int amount)
		{
			Amount = amount;
		}

		public static Damage Default()
		{
			return new Damage(0);
		}

		public static Damage FromString(string s)
		{
			int amount;
			// Text that is null or not an integer gives an amount of 0.
			return !int.TryParse(s, out amount) ? Default() : new Damage(amount);
		}
	}
}
