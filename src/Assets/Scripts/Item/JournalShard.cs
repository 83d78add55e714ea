/*
 * Five journal shard identifiers, implicitly valued 0 through 4 in declared order.
 */
namespace Item
{
	public enum JournalShard
	{
		J01S01,
		J01S02,
		J01S03,
		J02S02,
		J03S03
	}
}
