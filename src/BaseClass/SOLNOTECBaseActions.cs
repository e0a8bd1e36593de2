using System;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Base for drivers: the events a driver raises to its host and the state the host reads.
	/// </summary>
	public class SOLNOTECBaseActions : IDisposable
	{
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		public Action<string> onError;

		// A link begins and ends
		public Action onBegin;
		public Action onEnd;

		// An address given to link was not well formed
		public Action onInvalidIP;

		// A device was found, or its state changed
		public Action<SOLNOTECBaseDevice> onAdd;
		public Action<SOLNOTECBaseDevice> onUpdate;
		public bool isLinked { get; set; } = false;
		public bool isOnline { get; set; } = false;
		public int pollingSeconds { get; set; } = 30;
		public virtual void Dispose() { }
	}
}
