using System;

namespace SOLNOTEC.Support
{
	/// <summary>
	/// While started, each logged message reaches displayMessage; stopped, messages are dropped.
	/// </summary>
	public class SOLNOTECLogger
	{
		public Action<string> displayMessage;
		volatile bool mStarted;
		public void Start()
		{
			mStarted = true;
		}
		public void Stop()
		{
			mStarted = false;
		}
		public void Log(string message)
		{
			if (mStarted)
				displayMessage?.Invoke(message);
		}
	}
}
