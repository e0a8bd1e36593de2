namespace SOLNOTEC.SDK.Device
{
	/// <summary>
	/// How a device's list is shown.
	/// </summary>
	public class CPLLCSDKListSettings
	{
		public string coverType { get; set; } = string.Empty;
	}
}
