namespace SOLNOTEC.SDK.Extension
{
	/// <summary>
	/// A button list in which exactly one option is active once one has been set.
	/// </summary>
	public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
	{
		string mCurrent = string.Empty;
		public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int size, string item, int number) : base(owner, coverType, size, item, number) { }
		// The active option; "" before any
		public string Current
		{
			get { return mCurrent; }
		}
		public void setMode(string mode)
		{
			mCurrent = mode ?? string.Empty;
		}
	}
}
