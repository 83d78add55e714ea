/*
 * Attempts to consume aether, reporting the leftover amount and whether aether needs updating.
 */
namespace Item
{
	public interface IAetherConsumerMB
	{
		bool TryConsumeAether(float aetherAmount, out float amountLeftover, out bool needToUpdateAether);
	}
}
