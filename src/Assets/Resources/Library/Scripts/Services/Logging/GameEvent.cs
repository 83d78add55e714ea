/// <summary>
/// Multicast event wrapper. Null subscribers are ignored, and a delegate subscribed twice is called
/// twice.
/// </summary>
public class GameEvent<T> : ISubscribableGameEvent<T>
{
	private System.Action<T> onEvent = null;

	/// <summary>
	/// Alerts all of the subscribed members.
	/// </summary>
	/// <param name="args">Arguments.</param>
	public void Fire(T args)
	{
		if (onEvent != null)
		{
			// A subscriber that throws stops the rest of the invocation list.
			onEvent(args);
		}
	}

	/// <summary>
	/// Clear this instance's subscriber list.
	/// </summary>
	public void Clear()
	{
		onEvent = null;
	}

	/// <summary>
	/// Subscribe the specified subscriber.
	/// </summary>
	/// <param name="subscriber">Subscriber.</param>
	public void Subscribe(System.Action<T> subscriber)
	{
		if (subscriber == null)
		{
			return;
		}

		onEvent += subscriber;
	}

	/// <summary>
	/// Unsubscribe the specified subscriber.
	/// </summary>
	/// <param name="subscriber">Subscriber.</param>
	public void Unsubscribe(System.Action<T> subscriber)
	{
		if (subscriber == null)
		{
			return;
		}

		onEvent -= subscriber;
	}
}
