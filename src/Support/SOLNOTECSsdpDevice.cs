namespace SOLNOTEC.Support
{
	/// <summary>
	/// One answer to an SSDP search.
	/// </summary>
	public class SOLNOTECSsdpDevice
	{
		public string USN { get; set; } = string.Empty;

		// "" when the answer has no LOCATION
		public string Location { get; set; } = string.Empty;

		// The IP address that answered
		public string Address { get; set; } = string.Empty;
	}
}
