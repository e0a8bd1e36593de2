/*
 * Runs SOLNOTECVenstar against StandInThermostat units, each on its own loopback address at port
 * 8080, with a fresh driver and units for each test, because xUnit builds the class per test and
 * calls Dispose afterwards. The constructor routes the driver's events into Added, Updates, Errors
 * and InvalidIPs, which the tests assert on. Updates is a BlockingCollection, so a test can wait,
 * with a timeout, for an update that comes later.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SOLNOTEC.Devices;
using Thermostat;
using Xunit;

namespace SOLNOTEC.Tests
{
	/// <summary>
	/// Each driver job run as a host joins it, against thermostat stand-ins on loopback.
	/// </summary>
	public class DriverTests : IDisposable
	{
		readonly List<StandInThermostat> Units = new List<StandInThermostat>();
		readonly SOLNOTECVenstar Driver = new SOLNOTECVenstar { discoverySeconds = 1 };
		readonly List<VenstarThermostat> Added = new List<VenstarThermostat>();
		readonly BlockingCollection<VenstarThermostat> Updates = new BlockingCollection<VenstarThermostat>();
		readonly ConcurrentQueue<string> Errors = new ConcurrentQueue<string>();
		int InvalidIPs;

		public DriverTests()
		{
			Environment.SetEnvironmentVariable("SSDP_GROUP", "127.0.0.1");
			Driver.onAdd = b => { b.isRegistered = true; Added.Add((VenstarThermostat)b); };
			Driver.onUpdate = b => Updates.Add((VenstarThermostat)b);
			Driver.onError = Errors.Enqueue;
			Driver.onInvalidIP = () => InvalidIPs++;
		}

		StandInThermostat Unit(string address, string name, string pin = "", string mac = "", bool celsius = false, int api = 7)
		{
			var Unit = new StandInThermostat(address, 8080, name, pin, mac, celsius, api);
			Units.Add(Unit);
			return Unit;
		}

		// Links to one stand-in by address and returns its thermostat
		VenstarThermostat Link(string address)
		{
			Driver.Link(new[] { address + ":8080" });
			// Assert.Single fails unless exactly one thermostat has been added, and then returns
			// it.
			return Assert.Single(Added);
		}

		public void Dispose()
		{
			Driver.Dispose();
			Units.ForEach(b => b.Dispose());
		}

		[Fact]
		public void LinkAnnouncesUnitsBySsdpAndAddressAndRefusesTheRest()
		{
			Unit("127.0.1.1", "Upstairs", mac: "81-22-97-e8");
			Unit("127.0.1.2", "Downstairs");
			Unit("127.0.1.3", "Old", api: 2);
			Driver.Link(new[] { "127.0.1.1", "127.0.1.2:8080", "127.0.1.3:8080", "300.1.1.1" });
			Assert.Equal(new[] { "81-22-97-E8 Upstairs", "127.0.1.2:8080 Downstairs" }, Added.Select(b => b.ID + " " + b.Name));
			Assert.Equal(1, InvalidIPs);
			Assert.Contains("Old API 2 does not meet minimum 3", Errors);
			Assert.True(Driver.isLinked && Driver.isOnline);
			// A second Link announces only the unit that is new
			Unit("127.0.1.4", "Attic");
			Driver.Link(new[] { "127.0.1.1", "127.0.1.2:8080", "127.0.1.4:8080" });
			Assert.Equal(new[] { "81-22-97-E8 Upstairs", "127.0.1.2:8080 Downstairs", "127.0.1.4:8080 Attic" }, Added.Select(b => b.ID + " " + b.Name));
			using (var Empty = new SOLNOTECVenstar { discoverySeconds = 1 })
			{
				var EmptyErrors = new List<string>();
				Empty.onError = EmptyErrors.Add;
				// Nothing listens at this address, so the link should end with the one "no
				// thermostats" error.
				Empty.Link(new[] { "127.0.1.9:8080" });
				Assert.Equal(new[] { "SOLNOTECVenstar: Link: No thermostats available" }, EmptyErrors);
			}
		}

		[Fact]
		public void RefreshShowsChangesAndMissedPollsTurnUnitUnavailable()
		{
			var Unit1 = Unit("127.0.2.1", "Hall");
			var Hall = Link("127.0.2.1");
			Unit1.spacetemp = 75;
			Driver.Refresh();
			Assert.True(Updates.TryTake(out var Updated, 5000));
			Assert.Equal(75, Updated.currentTemp);
			Unit1.Dispose();
			// After the unit is gone, the first missed refresh is expected to mark only the driver
			// offline. The second is expected to report the thermostat as unavailable.
			Driver.Refresh();
			Assert.False(Updates.TryTake(out _, 1500));
			Assert.True(Hall.isAvailable);
			Assert.False(Driver.isOnline);
			Driver.Refresh();
			Assert.True(Updates.TryTake(out Updated, 5000));
			Assert.False(Updated.isAvailable);
		}

		[Fact]
		public void StatusIsReadInEitherUnitAndConverted()
		{
			var F = Unit("127.0.3.1", "F");
			F.away = 1;
			F.fan = 1;
			Unit("127.0.3.2", "C", celsius: true).schedule = 0;
			Driver.Link(new[] { "127.0.3.1:8080", "127.0.3.2:8080" });
			var (Fahrenheit, Celsius) = (Added[0], Added[1]);
			Assert.Equal((false, "Off", 68d, 74d, 35d, 90d, 99d, 1d, 71d, 45d, "On", "Away"), (Fahrenheit.isCentigrade, Fahrenheit.currentMode, Fahrenheit.heat.value, Fahrenheit.cool.value,
				Fahrenheit.heat.min, Fahrenheit.heat.max, Fahrenheit.cool.max, Fahrenheit.heat.step, Fahrenheit.currentTemp, Fahrenheit.humidity, Fahrenheit.currentFanMode, Fahrenheit.currentSmart));
			Assert.Equal(new[] { "Off", "Heat", "Cool", "Auto" }, Fahrenheit.modes.Keys);
			Assert.Equal((true, 20d, 24d, 2d, 32d, 0.5, 21.5, "Auto", "Hold"), (Celsius.isCentigrade, Celsius.heat.value, Celsius.cool.value,
				Celsius.heat.min, Celsius.heat.max, Celsius.heat.step, Celsius.currentTemp, Celsius.currentFanMode, Celsius.currentSmart));
			// After switching unit and syncing, setpoints are expected at the nearest step and
			// temperature to one decimal. 74 F is 23.33 C, shown as 23.5. 71 F is 21.67 C, shown
			// as 21.7. 24 C is 75.2 F, shown as 75.
			Fahrenheit.isCentigrade = true;
			Fahrenheit.sync();
			Assert.Equal((20d, 23.5, 32d, 0.5, 21.7), (Fahrenheit.heat.value, Fahrenheit.cool.value, Fahrenheit.heat.max, Fahrenheit.heat.step, Fahrenheit.currentTemp));
			Celsius.isCentigrade = false;
			Celsius.sync();
			Assert.Equal((68d, 75d, 90d, 1d, 70.7), (Celsius.heat.value, Celsius.cool.value, Celsius.heat.max, Celsius.heat.step, Celsius.currentTemp));
		}

		[Fact]
		public void AutoModePushesCoolUpAndUnknownModeSendsNothing()
		{
			var Unit1 = Unit("127.0.4.1", "Hall");
			Unit1.heattemp = 70;
			Unit1.cooltemp = 71;
			var Hall = Link("127.0.4.1");
			// "Dry" is not in the modes, so nothing should be sent and the unit stays in mode 0.
			Hall.sendModeCommand("Dry");
			Assert.Equal((0, 70d, 71d), (Unit1.mode, Unit1.heattemp, Unit1.cooltemp));
			Hall.sendModeCommand("Auto");
			Assert.Equal((3, 70d, 72d), (Unit1.mode, Unit1.heattemp, Unit1.cooltemp));
			Assert.Equal("Auto", Hall.currentMode);
			Assert.Empty(Errors);
		}

		[Fact]
		public void FanCommandChangesTheUnitsFan()
		{
			var Unit1 = Unit("127.0.5.1", "Hall");
			var Hall = Link("127.0.5.1");
			Hall.sendFanCommand("On");
			Assert.Equal(1, Unit1.fan);
			Assert.Equal("On", Hall.currentFanMode);
		}

		[Fact]
		public void AwayClearsTheScheduleFirst()
		{
			var Unit1 = Unit("127.0.6.1", "Hall");
			var Hall = Link("127.0.6.1");
			Assert.Equal("Schedule", Hall.currentSmart);
			// Away is expected to clear the schedule as well, and Hold to leave both off.
			Hall.sendSmartCommand(VenstarThermostat.cAway);
			Assert.Equal((1, 0, "Away"), (Unit1.away, Unit1.schedule, Hall.currentSmart));
			Hall.sendSmartCommand(VenstarThermostat.cHold);
			Assert.Equal((0, 0, "Hold"), (Unit1.away, Unit1.schedule, Hall.currentSmart));
		}

		[Fact]
		public void SetpointsKeepTheGapInAutoAndRefusalsReachOnError()
		{
			var Unit1 = Unit("127.0.7.1", "Hall");
			Unit1.mode = 3;
			var Hall = Link("127.0.7.1");
			Hall.setHeatTemp(73);
			Assert.Equal((73d, 75d), (Unit1.heattemp, Unit1.cooltemp));
			Hall.setCoolTemp(70);
			Assert.Equal((68d, 70d), (Unit1.heattemp, Unit1.cooltemp));
			Hall.setAutoTemp(72);
			Assert.Equal((71d, 73d, 72d), (Unit1.heattemp, Unit1.cooltemp, Hall.auto.value));
			Hall.setHeatTemp(95);
			Assert.Equal((71d, 71d), (Unit1.heattemp, Hall.heat.value));
			Assert.Contains(Errors, b => b.Contains("set error setpoint out of range"));
		}

		[Fact]
		public void ShortPinIsPaddedAndMissingPinIsReported()
		{
			Unit("127.0.8.1", "Hall", pin: "0042");
			Driver.Link(new[] { "127.0.8.1:8080" });
			Assert.Empty(Added);
			Assert.Contains(Errors, b => b.Contains("PIN required"));
			Driver.Link(new[] { "127.0.8.1:8080" }, "42");
			Assert.Equal("0042", Driver.pin);
			Assert.Contains(Added, b => b.Name == "Hall");
		}

		[Fact]
		public void NoPollRunsAfterDispose()
		{
			var Unit1 = Unit("127.0.9.1", "Hall");
			Link("127.0.9.1");
			Driver.Dispose();
			Assert.False(Driver.isLinked);
			var Lines = new ConcurrentQueue<string>();
			Driver.onConsole = Lines.Enqueue;
			// After Dispose, a Refresh must not start a poll, so no line containing xTimedout may
			// appear within the following second.
			Driver.Refresh();
			Thread.Sleep(1000);
			Assert.DoesNotContain(Lines, b => b.Contains("xTimedout"));
		}
	}
}
