using System;
using System.Threading;

namespace SOLNOTEC.Support
{
	/// <summary>
	/// Runs onTimedout on its own thread once every interval, never two at once. Failed() doubles
	/// the interval up to backoffMaximum seconds; Succeeded() returns it to the started one.
	/// </summary>
	public class SOLNOTECPolling : IDisposable
	{
		public Action onTimedout;
		public Action<string> onConsole;
		public int backoffMaximum { get; set; } = 300;
		/// <summary>
		/// Guards every field below; onTimedout runs outside it.
		/// </summary>
		readonly object mLock = new object();
		Thread mThread;
		// Started interval and the current one, in seconds
		int mSeconds;
		int mInterval;
		// When the last tick ended, or polling was (re)started
		DateTime mLast;
		bool mNow;
		bool mStopped;
		// Start polling, or restart it with a new interval
		public void Start(int seconds)
		{
			onConsole?.Invoke($"SOLNOTECPolling: Start({seconds})");
			lock (mLock)
			{
				if (mStopped)
					return;
				mSeconds = mInterval = Math.Max(1, seconds);
				mLast = DateTime.UtcNow;
				if (mThread == null)
				{
					mThread = new Thread(xRun) { IsBackground = true, Name = "SOLNOTECPolling" };
					mThread.Start();
				}
				Monitor.PulseAll(mLock);
			}
		}
		// Bring the next tick forward to now; it runs on the polling thread
		public void PollNow()
		{
			lock (mLock)
			{
				mNow = true;
				Monitor.PulseAll(mLock);
			}
		}
		public void Failed()
		{
			lock (mLock)
			{
				mInterval = Math.Min(mInterval * 2, Math.Max(mSeconds, backoffMaximum));
			}
		}
		public void Succeeded()
		{
			lock (mLock)
			{
				mInterval = mSeconds;
			}
		}
		// Stop polling; once this returns no tick is running or starts
		public void Dispose()
		{
			Thread Worker;
			lock (mLock)
			{
				mStopped = true;
				Worker = mThread;
				Monitor.PulseAll(mLock);
			}
			if (Worker != null && Worker != Thread.CurrentThread)
				Worker.Join();
		}
		void xRun()
		{
			while (true)
			{
				lock (mLock)
				{
					while (!mStopped && !mNow)
					{
						var Remaining = mLast.AddSeconds(mInterval) - DateTime.UtcNow;
						if (Remaining <= TimeSpan.Zero)
							break;
						Monitor.Wait(mLock, Remaining);
					}
					if (mStopped)
						return;
					mNow = false;
				}
				try
				{
					onTimedout?.Invoke();
				}
				catch (Exception e)
				{
					onConsole?.Invoke($"SOLNOTECPolling: onTimedout {e.Message}");
				}
				lock (mLock)
				{
					mLast = DateTime.UtcNow;
				}
			}
		}
	}
}
