using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SOLNOTEC.Support
{
	/// <summary>
	/// Sends an SSDP M-SEARCH to the multicast group (or to the address in SSDP_GROUP when set)
	/// and to port 1900 of each given address, then collects the answers.
	/// </summary>
	public class SOLNOTECSsdp : IDisposable
	{
		public const string cGroup = "239.255.255.250";
		public const int cPort = 1900;
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		readonly UdpClient mClient = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
		/// <summary>
		/// Listens for the given seconds and returns each responder whose ST is the target once. A
		/// send that fails is reported and the other sends still go.
		/// </summary>
		public List<SOLNOTECSsdpDevice> Search(string target, int seconds, IEnumerable<string> addresses)
		{
			onConsole?.Invoke($"SOLNOTECSsdp: Search({target}, {seconds})");
			var Group = Environment.GetEnvironmentVariable("SSDP_GROUP");
			var Request = Encoding.ASCII.GetBytes($"M-SEARCH * HTTP/1.1\r\nHOST: {cGroup}:{cPort}\r\nMAN: \"ssdp:discover\"\r\nMX: {seconds}\r\nST: {target}\r\n\r\n");
			foreach (var Address in new[] { string.IsNullOrEmpty(Group) ? cGroup : Group }.Concat(addresses ?? new string[0]))
			{
				try
				{
					mClient.Send(Request, Request.Length, new IPEndPoint(IPAddress.Parse(Address), cPort));
				}
				catch (Exception e)
				{
					onException?.Invoke($"SOLNOTECSsdp: Search send to {Address}", e);
				}
			}
			var Found = new List<SOLNOTECSsdpDevice>();
			var Until = DateTime.UtcNow.AddSeconds(seconds);
			for (var Remaining = Until - DateTime.UtcNow; Remaining > TimeSpan.Zero; Remaining = Until - DateTime.UtcNow)
			{
				if (!mClient.Client.Poll((int)(Remaining.TotalMilliseconds * 1000), SelectMode.SelectRead))
					break;
				var From = new IPEndPoint(IPAddress.Any, 0);
				string Answer;
				try
				{
					Answer = Encoding.ASCII.GetString(mClient.Receive(ref From));
				}
				catch (SocketException e)
				{ // e.g. an address with nothing listening on the port
					onConsole?.Invoke($"SOLNOTECSsdp: Search receive {e.SocketErrorCode}");
					continue;
				}
				var Headers = Answer.Split('\n')
					.Select(b => b.Split(new[] { ':' }, 2))
					.Where(b => b.Length == 2)
					.GroupBy(b => b[0].Trim().ToUpperInvariant())
					.ToDictionary(b => b.Key, b => b.First()[1].Trim());
				if (!Headers.TryGetValue("ST", out var ST) || !string.Equals(ST, target, StringComparison.OrdinalIgnoreCase))
					continue;
				var Device = new SOLNOTECSsdpDevice
				{
					USN = Headers.TryGetValue("USN", out var USN) ? USN : string.Empty,
					Location = Headers.TryGetValue("LOCATION", out var Location) ? Location : string.Empty,
					Address = From.Address.ToString(),
				};
				onConsole?.Invoke($"SOLNOTECSsdp: Search found {Device.USN} at {Device.Address}");
				if (!Found.Any(b => b.USN == Device.USN && b.Address == Device.Address))
					Found.Add(Device);
			}
			return Found;
		}
		public void Dispose()
		{
			mClient.Dispose();
		}
	}
}
