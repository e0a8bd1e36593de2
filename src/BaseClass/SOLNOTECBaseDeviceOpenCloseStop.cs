namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Base for devices that open, close and stop.
	/// </summary>
	public class SOLNOTECBaseDeviceOpenCloseStop : SOLNOTECBaseDevice
	{
	}
}
