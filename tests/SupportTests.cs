/*
 * Tests for the support pieces. They cover a debug switch that turns on when a file named after
 * the driver assembly appears under License, a home version read from an environment variable, an
 * interlocked mode list, and a weather device's text summary. The debug test replaces the
 * process-wide console writer and the version test sets an environment variable.
 */
using System;
using System.IO;
using System.Threading;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using SOLNOTEC.License;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Device;
using Xunit;

// Tests bind fixed loopback ports and swap the console, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SOLNOTEC.Tests
{
	public class SupportTests
	{
		class Owner : ICPLLCOwner { }

		[Fact]
		public void DriverFlagFileTurnsDebugLoggingOn()
		{
			// Deleting the flag first makes the switch start off, so the "before" line must not be
			// logged.
			var Flag = Path.Combine("License", typeof(SOLNOTECVenstar).Assembly.GetName().Name);
			Directory.CreateDirectory("License");
			File.Delete(Flag);
			var Output = new StringWriter();
			var Saved = Console.Out;
			// Synchronized wraps the buffer in one lock, so writes from any thread stay whole.
			Console.SetOut(TextWriter.Synchronized(Output));
			try
			{
				using (var Changed = new ManualResetEventSlim())
				using (var Switch = new SOLNOTECDebugSwitch(typeof(SOLNOTECVenstar).Assembly, "Venstar", false))
				{
					// Only a change to on sets the event, so the wait below ends when the switch
					// sees the new file, or fails after 5 seconds.
					Switch.onChanged = b => { if (b) Changed.Set(); };
					Switch.Start();
					Assert.Equal("1.0.0.0", Switch.driverVersion);
					Switch.Log("before");
					File.WriteAllText(Flag, string.Empty);
					Assert.True(Changed.Wait(5000));
					Assert.True(Switch.isOn);
					Switch.Log("after");
				}
			}
			finally
			{
				// The console is restored before the asserts run, and the flag is removed so the
				// next run starts off.
				Console.SetOut(Saved);
				File.Delete(Flag);
			}
			Assert.DoesNotContain("Venstar - before", Output.ToString());
			Assert.Contains("Venstar - 1.0.0.0 logging ON", Output.ToString());
			Assert.Contains("Venstar - after", Output.ToString());
		}

		[Fact]
		public void HomeVersionIsReadFromTheConsole()
		{
			Environment.SetEnvironmentVariable("CRESTRON_VERSION", "Crestron Home 3.14.2");
			// 3.14.2 is at least 3.10 and below 4.0, so both results of atLeast are checked.
			Assert.Equal("3.14.2", SOLNOTECHomeVersion.version());
			Assert.True(SOLNOTECHomeVersion.atLeast(3, 10));
			Assert.False(SOLNOTECHomeVersion.atLeast(4, 0));
		}

		[Fact]
		public void InterlockKeepsOneModeActive()
		{
			var List = new CPLLCSDKDeviceListInterlock(new Owner(), new SOLNOTECListButtonsDevice { Name = "Hall" }, "Mode", 4);
			Assert.Equal(string.Empty, List.Current);
			// After two modes are set, only the last one is Current.
			List.setMode("Heat");
			List.setMode("Cool");
			Assert.Equal("Cool", List.Current);
		}

		[Fact]
		public void WeatherSummaryShowsOnlyValidReadings()
		{
			var Device = new SOLNOTECWeatherDevice { ID = "w1", Name = "Roof" };
			Assert.Contains("Temp: <none>", Device.ToString());
			Assert.Contains("Wind: <none>", Device.ToString());
			Device.hasTemperature = true;
			Device.temperature = 21.5;
			Device.hasWind = true;
			Device.windSpeed = 3;
			Device.windGust = 5;
			Device.windDirection = 90;
			Assert.Contains("Temp: 21.5", Device.ToString());
			Assert.Contains("Wind: 3 m/s (Gust: 5 m/s) / 90°", Device.ToString());
			Assert.Contains("Humidity: <none>", Device.ToString());
		}
	}
}
