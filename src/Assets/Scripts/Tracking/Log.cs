// The game's tracking log: info lines, analytics events and GA events, printed and handed to the subscribers (TrackingManager).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Tracking;
using UnityEngine;

// Properties of a tracked event.
public class Plist : Dictionary<string, object>
{
}

public class Log
{
	public delegate void TrackInfoHandler(string message);
	public delegate void TrackEventHandler(string name, Plist properties, string log);

	/// <summary>
	/// Handlers stay until their target component is destroyed; nothing else removes them, and one
	/// added twice is called twice.
	/// </summary>
	private static readonly List<TrackInfoHandler> infoHandlers = new List<TrackInfoHandler>();
	private static readonly List<TrackEventHandler> eventHandlers = new List<TrackEventHandler>();

	protected Log() { }

	// Engine log messages; the subscription ends when the subscribing component is destroyed.
	public static void SubscribeLog(Application.LogCallback handler)
	{
		Application.LogCallback forward = null;
		// The lambda refers to itself so it can unhook itself; this happens on the first message
		// after the subscriber is destroyed.
		forward = (message, stackTrace, type) =>
		{
			if (IsDestroyed(handler))
				Application.logMessageReceived -= forward;
			else
				handler(message, stackTrace, type);
		};
		Application.logMessageReceived += forward;
	}

	public static void SubscribeTrackInfo(TrackInfoHandler handler)
	{
		infoHandlers.Add(handler);
	}

	public static void SubscribeTrackEvent(TrackEventHandler handler)
	{
		eventHandlers.Add(handler);
	}

	public static void TrackInfo(string category, string message)
	{
		TrackInfo("[" + category + "] " + message);
	}

	public static void TrackInfo(string message)
	{
		Debug.Log("[INFO] " + message);
		// Handlers run over the copy from Live, so one that subscribes during the call does not
		// disturb the loop.
		foreach (TrackInfoHandler handler in Live(infoHandlers))
			handler(message);
	}

	public static void TrackEvent(string name, Plist properties = null)
	{
		// The console line lists each property after the name, e.g. "Purchase item=Sword price=3",
		// with invariant-culture values.
		StringBuilder log = new StringBuilder(name);
		if (properties != null)
		{
			foreach (KeyValuePair<string, object> property in properties)
				log.Append(' ').Append(property.Key).Append('=').Append(Convert.ToString(property.Value, CultureInfo.InvariantCulture));
		}

		Debug.Log("[EVENT] " + log);
		foreach (TrackEventHandler handler in Live(eventHandlers))
			handler(name, properties, log.ToString());
	}

	public static void TrackGA(string idPath, float? value = null)
	{
		GAEvent gaEvent = new GAEvent(idPath, value, value.HasValue ? idPath + "=" + value.Value.ToString(CultureInfo.InvariantCulture) : idPath);
		gaEvent.Fire();
		Debug.Log("[GA] " + gaEvent.Log);
	}

	// Handlers whose component has been destroyed are dropped.
	private static List<T> Live<T>(List<T> handlers) where T : class
	{
		// Static handlers and ones whose target is not a Unity object are always kept;
		// ReferenceEquals separates "no target" from a destroyed target, which Unity's == reports
		// as null.
		handlers.RemoveAll(h => IsDestroyed((Delegate)(object)h));
		return new List<T>(handlers);
	}

	private static bool IsDestroyed(Delegate handler)
	{
		UnityEngine.Object target = handler.Target as UnityEngine.Object;
		return !ReferenceEquals(target, null) && target == null;
	}
}

namespace Tracking
{
	/// <summary>
	/// Gives code in the Tracking namespace the same static members under the Log name.
	/// </summary>
	public class Log : global::Log
	{
	}
}
