// Stand-in for the control system's console (Crestron.SimplSharp), which exists only on the host
// processor. It holds just the members this library calls: lines go to standard output, and the
// processor's version comes from the environment variable CRESTRON_VERSION.
using System;

namespace Crestron.SimplSharp
{
	public static class CrestronConsole
	{
		public static void PrintLine(string message)
		{
			Console.WriteLine(message);
		}

		// Answers a version query with CRESTRON_VERSION; false with "" when it is unset.
		public static bool SendControlSystemCommand(string command, ref string response)
		{
			response = (command ?? string.Empty).Contains("version")
				? Environment.GetEnvironmentVariable("CRESTRON_VERSION") ?? string.Empty
				: string.Empty;
			return response != string.Empty;
		}
	}
}
