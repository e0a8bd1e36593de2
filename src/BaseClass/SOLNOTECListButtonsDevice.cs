namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// A device shown in the host's UI as a list of buttons.
	/// </summary>
	public class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
	{
	}
}
