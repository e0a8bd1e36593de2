// Starts one thermostat stand-in (see StandInThermostat.cs) and serves until it is stopped.
using System;
using System.Threading;

namespace Thermostat
{
	static class Program
	{
		static void Main(string[] args)
		{
			if (args.Length == 0 || !args[0].Contains(":"))
			{
				Console.WriteLine("usage: Thermostat <address:port> [--name N] [--pin P] [--mac M] [--celsius] [--api N]");
				Environment.Exit(2);
			}
			string Option(string key, string fallback) => Array.IndexOf(args, key) is var i && i > 0 && i + 1 < args.Length ? args[i + 1] : fallback;
			var Parts = args[0].Split(':');
			var Unit = new StandInThermostat(Parts[0], int.Parse(Parts[1]), Option("--name", "Thermostat"), Option("--pin", ""),
				Option("--mac", ""), Array.IndexOf(args, "--celsius") > 0, int.Parse(Option("--api", "7")));
			Unit.onConsole = Console.WriteLine;
			Console.WriteLine($"{Unit.name}: serving on {args[0]}");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
