using System;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// What every device shares: who it is, where it is reached and whether it answers. Strings
	/// default to empty, never null.
	/// </summary>
	public class SOLNOTECBaseDevice
	{
		public string ID { get; set; } = string.Empty;
		public string Name { get; set; } = string.Empty;
		public string Manufacturer { get; set; } = string.Empty;
		public string Model { get; set; } = string.Empty;
		public string SerialNumber { get; set; } = string.Empty;
		public string FirmwareVersion { get; set; } = string.Empty;
		public string Address { get; set; } = string.Empty;
		public string MAC { get; set; } = string.Empty;

		// A device counts as available until its driver finds that it no longer answers
		public bool isAvailable { get; set; } = true;

		// Set once the host has registered the device
		public bool isRegistered { get; set; } = false;

		public Action<string> onConsole;
		public Action<string, Exception> onException;

		public override string ToString()
		{
			return $"ID:{ID} Address:{Address}";
		}
	}
}
