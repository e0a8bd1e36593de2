namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Base for open/close/stop devices such as shades. Every set method is an empty virtual hook,
	/// so a subclass that doesn't override one silently ignores that command.
	/// </summary>
	public class SOLNOTECTriStateDevice : SOLNOTECBaseDeviceOpenCloseStop
	{
		// If the device supports percentage positioning
		// via this property
		public double position { get; set; } = 0;
		public SOLNOTECScale positionScale { get; set; } = new SOLNOTECScale();

		/// <summary>
		/// Only when this is true do position and positionScale carry a reading; otherwise they
		/// keep their defaults.
		/// </summary>
		public bool hasPosition { get; set; } = false;

		// Support for slat tilt
		public bool hasTilt { get; set; } = false;

		// Percentage position of the tilt
		public double tilt { get; set; } = 0;

		// Can 'Open Tilt' and 'Close Tilt'?
		public bool hasOpenTilt { get; set; } = false;
		public bool hasCloseTilt { get; set; } = false;
		public virtual void setOpen() { }
		public virtual void setClose() { }
		public virtual void setStop() { }
		public virtual void setPosition(double value) { }
		public virtual void setTiltOpen() { }
		public virtual void setTiltClose() { }
		public virtual void setTiltPosition(double value) { }
	}
}
