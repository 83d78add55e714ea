/*
 * Contract for an event that adds and removes Action<T> subscribers.
 */
using System;

public interface ISubscribableGameEvent<T>
{
	void Subscribe(Action<T> subscriber);
	void Unsubscribe(Action<T> subscriber);
}
