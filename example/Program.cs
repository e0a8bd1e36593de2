/*
 * Console host for SOLNOTECVenstar: Run wires the driver's events to printed lines and links to
 * the addresses on the command line. It then hands each line of standard input to Command until
 * input ends or a line reads "quit", and disposes the driver before the debug switch. Command
 * picks thermostats by the 1-based numbers that "list" prints. Show prints each added or updated
 * thermostat, taking the mode from a per-ID list kept in Lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using SOLNOTEC.License;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.Example
{
	/// <summary>
	/// Does the host's part for the thermostat driver: links to the addresses given as arguments
	/// (with an optional --pin), prints the driver's events and sends the commands read from
	/// standard input until "quit".
	/// </summary>
	class Program : ICPLLCOwner
	{
		// One mode list per thermostat ID, following its current mode
		readonly Dictionary<string, CPLLCSDKDeviceListInterlock> Lists = new Dictionary<string, CPLLCSDKDeviceListInterlock>();
		readonly SOLNOTECVenstar Driver = new SOLNOTECVenstar();
		static void Main(string[] args)
		{
			new Program().Run(args);
		}
		void Run(string[] args)
		{
			var Debug = new SOLNOTECDebugSwitch(typeof(SOLNOTECVenstar).Assembly, "Venstar", false);
			// While logging is on, the driver's console is the debug log
			Debug.onChanged = on => Driver.setConsole(on ? Debug.Log : (Action<string>)null);
			Debug.Start();
			Console.WriteLine($"Home version: {SOLNOTECHomeVersion.version()}");
			// The thermostat is marked registered before it is printed, so the add handler is
			// where the host takes it on.
			Driver.onAdd = b => { b.isRegistered = true; Show("add", (VenstarThermostat)b); };
			Driver.onUpdate = b => Show("update", (VenstarThermostat)b);
			Driver.onError = b => Console.WriteLine($"error: {b}");
			Driver.onInvalidIP = () => Console.WriteLine("invalid address");
			var PinAt = Array.IndexOf(args, "--pin");
			// Every argument except --pin and the word after it is an address. With no --pin,
			// PinAt is -1 and the || keeps every argument. For "a --pin 1234 b" the addresses are
			// a and b and the PIN is 1234. A trailing --pin with nothing after it drops only
			// itself and gives an empty PIN.
			Driver.Link(args.Where((b, i) => i != PinAt && i != PinAt + 1 || PinAt < 0), PinAt >= 0 && PinAt + 1 < args.Length ? args[PinAt + 1] : string.Empty);
			string Line;
			while ((Line = Console.ReadLine()) != null && Line.Trim() != "quit")
			{
				try
				{
					// Empty entries are dropped, so extra spaces don't shift word positions. A bad
					// number, too few words or an unknown command throws, and the catch prints the
					// usage line instead of ending the loop.
					Command(Line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
				}
				catch (Exception e)
				{
					Console.WriteLine($"{e.Message}: <n> mode|fan|smart <label>, <n> heat|cool|auto <temperature>, <n> sync, refresh, list, quit");
				}
			}
			Driver.Dispose();
			Debug.Dispose();
		}
		void Command(string[] words)
		{
			var Thermostats = Driver.Thermostats;
			if (words.Length == 1 && words[0] == "refresh")
				Driver.Refresh();
			else if (words.Length == 1 && words[0] == "list")
			{
				for (var i = 0; i < Thermostats.Count; i++)
				{
					var b = Thermostats[i];
					Console.WriteLine($"{i + 1}: {b.ID} {b.Name} modes: {string.Join(",", b.modes.Keys)} fan: {string.Join(",", b.fanModes.Keys)} smart: {string.Join(",", b.smartModes.Keys)}");
				}
			}
			else
			{
				var Unit = Thermostats[int.Parse(words[0]) - 1];
				// This is a local function, so only the setpoint commands parse words[2] as a
				// number. The invariant culture makes "21.5" read the same in every locale.
				double Temp() => double.Parse(words[2], CultureInfo.InvariantCulture);
				switch (words[1])
				{
					case "mode": Unit.sendModeCommand(words[2]); break;
					case "fan": Unit.sendFanCommand(words[2]); break;
					case "smart": Unit.sendSmartCommand(words[2]); break;
					case "heat": Unit.setHeatTemp(Temp()); break;
					case "cool": Unit.setCoolTemp(Temp()); break;
					case "auto": Unit.setAutoTemp(Temp()); break;
					case "sync": Unit.sync(); break;
					default: throw new ArgumentException($"unknown command {words[1]}");
				}
			}
		}
		void Show(string what, VenstarThermostat b)
		{
			string Current;
			lock (Lists)
			{
				// A list is made the first time an ID is seen, sized by the mode count at that
				// moment; later calls reuse it, and the lock makes the look-up, create and mode
				// read one step.
				if (!Lists.TryGetValue(b.ID, out var List))
					Lists[b.ID] = List = new CPLLCSDKDeviceListInterlock(this, new SOLNOTECListButtonsDevice { ID = b.ID, Name = b.Name }, "Mode", b.modes.Count);
				List.setMode(b.currentMode);
				Current = List.Current;
			}
			var Unit = b.isCentigrade ? "C" : "F";
			Console.WriteLine($"{what}: {b.ID} \"{b.Name}\" available:{b.isAvailable} mode:{Current} fan:{b.currentFanMode} smart:{b.currentSmart} "
				+ $"temp:{b.currentTemp}{Unit} heat:{b.heat.value} cool:{b.cool.value} auto:{b.auto.value} ({b.heat.min}-{b.cool.max}{Unit}) humidity:{b.humidity}%");
		}
	}
}
