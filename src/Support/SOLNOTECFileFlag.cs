using System;
using System.IO;
using System.Threading;

namespace SOLNOTEC.Support
{
	/// <summary>
	/// A flag that is set while the file folder/name exists below the working folder. Once
	/// started it is checked every second, and each change raises onChanged; a flag already set
	/// at Start counts as a change.
	/// </summary>
	public class SOLNOTECFileFlag : IDisposable
	{
		public Action<bool> onChanged;
		public Action<string, Exception> onException;
		readonly string mPath;
		readonly object mLock = new object();
		Timer mTimer;
		bool mWasSet;
		public SOLNOTECFileFlag(string folder, string name)
		{
			mPath = Path.Combine(folder, name);
		}
		public bool isSet
		{
			get { return File.Exists(mPath); }
		}
		public void Start()
		{
			xCheck(null);
			mTimer = new Timer(xCheck, null, 1000, 1000);
		}
		void xCheck(object state)
		{
			try
			{
				lock (mLock)
				{
					var IsSetNow = isSet;
					if (IsSetNow == mWasSet)
						return;
					mWasSet = IsSetNow;
					onChanged?.Invoke(IsSetNow);
				}
			}
			catch (Exception e)
			{
				onException?.Invoke($"SOLNOTECFileFlag: {mPath}", e);
			}
		}
		public void Dispose()
		{
			mTimer?.Dispose();
		}
	}
}
