using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
	/// <summary>
	/// A list of buttons that a device shows in the host's UI. The list itself is built by
	/// newList, so a subclass can build another kind.
	/// </summary>
	public class CPLLCSDKDeviceButtonList
	{
		public Action<string> onConsole;
		readonly ICPLLCOwner mOwner;
		readonly SOLNOTECListButtonsDevice mDevice;
		readonly CPLLCSDKListSettings mSettings = new CPLLCSDKListSettings();
		protected CPLLCSDKExtensionUIButtonList _list;
		public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10)
		{
			mOwner = owner;
			mDevice = device;
			_list = newList(item, number);
		}
		public SOLNOTECListButtonsDevice GetSDKDevice()
		{
			return mDevice;
		}
		public ICPLLCOwner GetListOwner()
		{
			return mOwner;
		}
		public CPLLCSDKListSettings GetListSettings()
		{
			return mSettings;
		}
		protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
		{
			return new CPLLCSDKExtensionUIButtonList(GetListOwner(), GetListSettings().coverType, 100, item, number);
		}
	}
}
