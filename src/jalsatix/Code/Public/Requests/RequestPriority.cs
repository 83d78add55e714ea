/*
 * Explicit values ordered so Highest is largest at 150 and Background smallest at 100.
 */
namespace Requests
{
	public enum RequestPriority
	{
		Highest = 150,
		High = 140,
		Default = 130,
		MusicStream = 120,
		Background = 100
	}
}
