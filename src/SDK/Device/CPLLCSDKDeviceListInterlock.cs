/*
 * Makes the button-list device build an interlock list and passes the list's current value and
 * mode setting through to it.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;


namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
    {
        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10) : base(owner, device, item, number) { }    
        /// <summary>
        /// Builds the interlock list from the list owner, the cover type in the list settings, and
        /// the given item and count.
        /// </summary>
        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            onConsole?.Invoke($"CPLLCSDKDeviceListInterlock::newList Name: {GetSDKDevice().Name} Item: {item} Number: {number}");
            return new CPLLCSDKExtensionUIListInterlock(GetListOwner(), GetListSettings().coverType, 100, item, number);
        }
        public string Current
        {
            // Gives an empty string when _list is null, is not an interlock list, or has a null
            // Current.
            get { return (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty; }
        }
        /// <summary>
        /// If _list is not an interlock list, the mode is only logged and nothing else changes.
        /// </summary>
        public void setMode(string mode)
        {
            onConsole?.Invoke("CPLLCSDKDeviceListInterlock::setMode Name: " + GetSDKDevice().Name + " Mode: " + mode);
            (_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
