using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Unix-time helpers for the server's "yyyy-MM-dd HH:mm:ss" date strings, which are local times.
/// </summary>
public static class UnixTime
{
	private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// Seconds from now until the given time; negative once it has passed. For example, a time one
	/// day ahead gives about 86400.
	/// </summary>
	public static double DiffFromNow2StringTime(string time)
	{
		// Dashes become slashes as elsewhere in the game, so "2020-01-31 12:00:00" parses the same
		// way EventManager parses it.
		DateTime target = DateTime.Parse(time.Replace('-', '/'), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
		return ToUnixTime(target) - ToUnixTime(DateTime.Now);
	}

	private static double ToUnixTime(DateTime dateTime)
	{
		return (dateTime.ToUniversalTime() - Epoch).TotalSeconds;
	}
}
