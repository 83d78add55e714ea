/*
 * Three cancellation modes for a request, implicitly valued 0 through 2.
 */
namespace Requests
{
	public enum RequestCancelMode
	{
		NeverCancel,
		CancelAndRestartWhenPriority,
		CancelAndForget
	}
}
