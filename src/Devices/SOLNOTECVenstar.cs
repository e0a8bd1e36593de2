using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.Devices
{
	/// <summary>
	/// Finds thermostats by SSDP plus direct addresses, polls them on a timer, raises add and
	/// update events, and marks units offline after repeated missed polls.
	/// </summary>
	public class SOLNOTECVenstar : SOLNOTECBaseActions
	{ // Global Constants
		public const string cSearchTarget = "venstar:thermostat:ecp";
		// Perform a full network scan every (x) polling attempts
		public const int cSearchEvery = 10;

		// Minimum supported API version
		public const int cMinApi = 3;

		// For venstar:thermostat:ecp search responses, e.g.
		//
		// USN: "81-22-97-E8::venstar:thermostat:ecp"
		// ST: "venstar:thermostat:ecp"
		// Group 1 is the MAC and group 2 the type after "::".
		static readonly Regex cUSNParser = new Regex(@"^([^:]*)::(.*)$", RegexOptions.IgnoreCase);

		/// <summary>
		/// Returns a copy taken under mLock, so callers can enumerate it while discovery adds
		/// thermostats on the polling thread.
		/// </summary>
		public List<VenstarThermostat> Thermostats
		{ // Keep a copy of the list around with a mutex
			get { lock (mLock) { return Items.ToList(); } }
		}

		public int discoverySeconds
		{ // Get/Set the number of seconds spent listening for thermostats
			get { return mDiscoverySeconds; }
			set { mDiscoverySeconds = value; }
		}
		/// <summary>
		/// Consecutive failed fetches allowed before a thermostat is marked unavailable. With the
		/// default of 2, the second miss in a row marks it offline.
		/// </summary>
		public int missedPolls
		{ // Get/Set the number of missed polling attempts before declaring offline
			get { return mMissedPolls; }
			set { mMissedPolls = value; }
		}
		public string pin
		{ // Get the pin given
			get { return mPin; }
		}
		void SetPin(string b) { mPin = b; }
		// Our list of thermostats
		readonly List<VenstarThermostat> Items = new List<VenstarThermostat>();
		// The polling FSM
		readonly SOLNOTECPolling mPolling = new SOLNOTECPolling();
		// Flag that we're linked
		bool mIsLinked;
		// Keep a counter to trigger periodic discovery
		int mCounter;
		// Seconds to wait for devices to respond to discovery
		int mDiscoverySeconds = 3;
		// Missed polls
		int mMissedPolls = 2;
		// Range of addresses being targeted
		List<string> mAddresses = new List<string>();
		/// <summary>
		/// Guards Items, mAddresses and mIsLinked.
		/// </summary>
		readonly object mLock = new object();
		/// <summary>
		/// Serializes discovery so Link and the poll timer never scan at once. It is taken before
		/// mLock, never inside it.
		/// </summary>
		readonly object mSearch = new object();
		string mPin = string.Empty;
		public SOLNOTECVenstar()
		{
			// Every poll tick runs xTimedout.
			mPolling.onTimedout = xTimedout;
			mPolling.backoffMaximum = 60; // Back off at most a minute
		}

		public override void Dispose()
		{
			onConsole?.Invoke("SOLNOTECVenstar: Dispose");
			try
			{ // Stop the polling engine
				// Polling stops first so no tick runs against thermostats that are being closed.
				mPolling.Dispose();
				// Unlink all the thermostats
				foreach (var ThisThermostat in Thermostats)
				{
					ThisThermostat.Disconnect();
				}
				isLinked = false;
			}
			catch (Exception e)
			{
				onException?.Invoke("SOLNOTECVenstar: Dispose", e);
			}
		}
		public void setConsole(Action<string> console)
		{
			onConsole = console;
			onConsole?.Invoke("\tsetConsole");
			// Pass down console and exception handlers
			mPolling.onConsole = console;
			foreach (var ThisThermostat in Thermostats)
			{
				ThisThermostat.setConsole(console);
			}
		}
		// Begin or update monitoring of thermostats
		public void Link(IEnumerable<string> addresses = null, string pin = "")
		{
			onConsole?.Invoke($"SOLNOTECVenstar: Link(pin={(string.IsNullOrEmpty(pin) ? string.Empty : "****")})");
			try
			{
				onBegin?.Invoke();
				// The pin is a 4-digit (left-padded) number
				pin = (pin ?? string.Empty).Trim();
				// A short pin is zero-padded, so "42" becomes "0042". An empty pin stays empty,
				// and a pin longer than 4 characters is not cut.
				SetPin(pin == string.Empty ? string.Empty : pin.PadLeft(4, '0'));
				// Save the valid addresses
				var Trimmed = (addresses ?? new string[0])
					.Select(b => b.Trim())
					.Distinct()
					.Where(b => b != string.Empty)
					.ToList();
				// Bad addresses are reported one by one, and linking carries on with the rest.
				foreach (var BadAddress in Trimmed.Where(b => !dValid(b)))
				{ // Drop this address as it's poorly formed
					onConsole?.Invoke($"SOLNOTECVenstar: Link() skipping invalid address '{BadAddress}'");
					onInvalidIP?.Invoke();
				}
				// Save the range of IPs for network searches
				lock (mLock)
				{
					// Duplicates and blanks were removed above. The list is replaced as a whole
					// under the lock, so a discovery snapshot sees either the old list or the new
					// one.
					mAddresses = Trimmed.Where(dValid).ToList();
				}
				// Always do an initial discovery
				dDiscover();
				// Flag that we're linked
				bool WasLinked;
				lock (mLock)
				{
					// This is set only after the first discovery. dDiscovered announces new units
					// only when linked, so the units found by the first Link are announced once,
					// by the loop below; a later Link's new units were announced by dDiscovered.
					WasLinked = mIsLinked;
					mIsLinked = true;
				}
				// Take a snapshot of the connected thermostats
				var ThermostatsLocal = Thermostats;
				// Announce each thermostat on the first Link
				foreach (var ThisThermostat in ThermostatsLocal)
				{
					if (!WasLinked)
						xAdd(ThisThermostat);
				}
				// Check for any successes
				if (ThermostatsLocal.Count == 0)
				{
					onError?.Invoke("SOLNOTECVenstar: Link: No thermostats available");
				}
				// Whether or not a thermostat is available is based on whether or not we connected
				isLinked = true;
				// The driver counts as online if at least one discovered unit answered.
				isOnline = ThermostatsLocal.Any(b => b.isAvailable);
				// Start background polling
				mPolling.Start(Math.Max(30, pollingSeconds));
			}
			catch (Exception e)
			{
				onException?.Invoke("SOLNOTECVenstar: Link", e);
			}
			finally
			{
				onEnd?.Invoke();
			}
		}
		// Determine whether or not an address is well-formed. Addresses may contain a port, e.g. "192.168.4.2:80"
		static bool dValid(string address)
		{
			var Parts = (address ?? string.Empty).Split(':');
			return !(Parts.Length > 2 || !System.Net.IPAddress.TryParse(Parts[0], out var _) || Parts.Length > 1 && (!int.TryParse(Parts[1], out var Port) || Port <= 0 || Port >= 65536));
		}
		// Scan the network once
		void dDiscover()
		{
			onConsole?.Invoke("SOLNOTECVenstar: dDiscover");
			lock (mSearch)
			{
				try
				{
					List<string> AddressesLocal;
					lock (mLock)
					{ // Take a snapshot of the potential IP subnets
						AddressesLocal = mAddresses.ToList();
					}
					List<SOLNOTECSsdpDevice> ssdpDevices;
					using (var Engine = new SOLNOTECSsdp { onConsole = onConsole, onException = onException })
					{
						// Listens for at least one second and targets bare IPs, with any port
						// stripped.
						ssdpDevices = Engine.Search(cSearchTarget, Math.Max(1, discoverySeconds), AddressesLocal.Select(b => b.Split(':')[0]));
					}
					foreach (var DeviceInfo in ssdpDevices)
					{ // Match the USN gleaned from SSDP because that matches up with the thermostat's MAC address
						var USNMatch = cUSNParser.Match(DeviceInfo.USN);
						// "81-22-97-E8::venstar:thermostat:ecp" yields "81-22-97-E8". Colons are
						// removed and letters upper-cased so IDs compare consistently.
						var FoundMAC = USNMatch.Success ? USNMatch.Groups[1].Value.Replace(":", string.Empty).ToUpperInvariant() : string.Empty;
						// If the response has no Location, the thermostat's own address is used.
						var FoundURL = DeviceInfo.Location != string.Empty ? DeviceInfo.Location : $"http://{DeviceInfo.Address}/";
						// The MAC is used as the ID when available, so a unit that changes IP maps
						// back to the same entry.
						var Found = dDiscovered(FoundMAC != string.Empty ? FoundMAC : DeviceInfo.Address, FoundURL);
						if (Found != null && USNMatch.Success)
						{ // Save the MAC address
							Found.MAC = FoundMAC;
							if (Found.Type == string.Empty)
							{ // Try and fill in the empty type (in case it got missed)
								Found.SetType(USNMatch.Groups[2].Value);
							}
						}
					}
					// Attempt to connect directly to any addresses the search didn't find
					foreach (var Address in AddressesLocal)
					{
						var AddressIP = Address.Split(':')[0];
						// An address that SSDP already answered is skipped. Any other is tried
						// directly, keeping its port.
						if (ssdpDevices.Any(b => b.Address == AddressIP))
							continue;
						if (dDiscovered(Address, "http://" + Address + "/") != null)
							continue;
						onConsole?.Invoke($"SOLNOTECVenstar: dDiscover({Address}) not found");
					}
				}
				catch (Exception e)
				{
					onException?.Invoke("SOLNOTECVenstar: dDiscover", e);
				}
			}
		}
		// Find a known thermostat or connect to a newly discovered one
		VenstarThermostat dDiscovered(string id, string url)
		{
			onConsole?.Invoke($"SOLNOTECVenstar: dDiscovered({id}) URL={url}");
			lock (mLock)
			{ // Search our list of thermostats for this one
				var Known = Items.FirstOrDefault(b => b.ID == id);
				if (Known != null)
				{ // This is a known and supported thermostat
					// A known unit is not fetched again here; only a moved URL is updated.
					if (!dSameRoot(Known.Url, url))
					{ // It has changed IP/URL
						Known.Connect(url);
					}
					return Known;
				}
			}
			// This must be a newly discovered thermostat
			var NewObject = new VenstarThermostat(this, id, url) { onConsole = onConsole, onException = onException };
			NewObject.setConsole(onConsole);
			// The fetch runs outside mLock because it is a network call.
			if (!NewObject.GetSettings())
			{ // Unable to connect to thermostat
				NewObject.Disconnect();
				return null;
			}
			else if (NewObject.ApiVersion < cMinApi)
			{ // Thermostat firmware too old
				onError?.Invoke($"{NewObject.Name} API {NewObject.ApiVersion} does not meet minimum {cMinApi}");
				NewObject.Disconnect();
				return null;
			}
			bool WasLinked;
			lock (mLock)
			{ // Save this thermostat for future polling and reconnections
				Items.Add(NewObject);
				WasLinked = mIsLinked;
			}
			// Before Link completes, the unit is not announced here, because Link announces the
			// whole list itself.
			if (WasLinked)
			{ // Announce the new thermostat
				xAdd(NewObject);
			}
			return NewObject;
		}
		// Determine whether or not two addresses refers to the same
		// thermostat by comparing URLs ignoring case and any trailing slashes
		static bool dSameRoot(string a, string b)
		{
			return string.Equals((a ?? string.Empty).TrimEnd('/'), (b ?? string.Empty).TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
		}
		// Something happened with a thermostat being added
		internal void xAdd(VenstarThermostat thermostat)
		{
			onConsole?.Invoke($"SOLNOTECVenstar: add({thermostat})");
			onAdd?.Invoke(thermostat);
		}
		// Something happened with a thermostat being updated
		internal void xUpdate(VenstarThermostat thermostat)
		{
			onConsole?.Invoke($"SOLNOTECVenstar: update({thermostat})");
			onUpdate?.Invoke(thermostat);
		}
		// Trigger a polling scan right away
		public void Refresh()
		{
			onConsole?.Invoke("SOLNOTECVenstar: Refresh");
			mPolling.PollNow();
		}
		// Polling runs this method every time the timer pops
		void xTimedout()
		{
			onConsole?.Invoke("SOLNOTECVenstar: xTimedout");
			try
			{
				var ThermostatsLocal = Thermostats;
				mCounter++;
				// With cSearchEvery at 10, a full scan runs on every tenth tick. It also runs
				// whenever no thermostat is known or any thermostat is unregistered.
				if (mCounter % cSearchEvery == 0 || ThermostatsLocal.Count == 0 ||
					ThermostatsLocal.Any(b => !b.isRegistered))
				{ // Trigger network discovery every now and then
					dDiscover();
					ThermostatsLocal = Thermostats;
				}
				// Check for online thermostats
				var OnlineCount = 0;
				foreach (var ThisThermostat in ThermostatsLocal)
				{
					if (dThermostat(ThisThermostat))
						++OnlineCount;
				}
				isOnline = OnlineCount > 0;
				// An empty list counts as success, so the backoff does not grow when nothing is
				// found. Any other poll with no unit online counts as a failure, and polling backs
				// off, at most to 60 s.
				if (OnlineCount > 0 || ThermostatsLocal.Count == 0)
				{
					mPolling.Succeeded();
				}
				else
				{
					mPolling.Failed();
				}
			}
			catch (Exception e)
			{
				onException?.Invoke("SOLNOTECVenstar: xTimedout", e);
			}
		}
		internal bool dThermostat(VenstarThermostat thermostat)
		{
			onConsole?.Invoke($"SOLNOTECVenstar: dThermostat({thermostat.ID})");
			// A text snapshot taken before the fetch. An update is raised only if the unit's
			// string form changed.
			var Before = thermostat.ToString();
			var Fetched = thermostat.GetSettings();
			if (Fetched)
			{ // It's been fetched by the polling thread
				thermostat.setMissedPolls(0);
				thermostat.isAvailable = true;
			}
			else
			{ // Count the missed poll
				thermostat.setMissedPolls(thermostat.getMissedPolls() + 1);
				// A unit stays available until the miss count reaches missedPolls. Any successful
				// fetch resets the count to zero.
				if (thermostat.getMissedPolls() >= missedPolls)
				{
					thermostat.isAvailable = false;
				}
			}
			if (thermostat.ToString() != Before)
				xUpdate(thermostat);
			return Fetched;
		}
	}
}
