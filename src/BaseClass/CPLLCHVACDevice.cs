using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Base for heating and cooling devices. Every command is an empty virtual hook, so a subclass
	/// that doesn't override one silently ignores that command.
	/// </summary>
	public class CPLLCHVACDevice : SOLNOTECSensorDevice
	{
		public bool hasThermostat { get; set; } = false;

		// Can be told to read its state again
		public bool hasSync { get; set; } = false;

		// One setpoint rather than separate heat and cool ones
		public bool useSingleSetPoint { get; set; } = false;

		// Temperatures are shown in Celsius
		public bool isCentigrade { get; set; } = false;
		public bool hasCurrentTemp { get; set; } = false;
		public double currentTemp { get; set; } = 0;
		public bool isOn { get; set; } = false;

		// The device's own value of its mode
		public string acMode { get; set; } = string.Empty;

		// Labels of the active mode, fan mode and smart mode
		public string currentMode { get; set; } = string.Empty;
		public string currentFanMode { get; set; } = string.Empty;
		public string currentSmart { get; set; } = string.Empty;

		// Setpoints, shown in the isCentigrade unit
		public SOLNOTECScale heat { get; set; } = new SOLNOTECScale();
		public SOLNOTECScale cool { get; set; } = new SOLNOTECScale();
		public SOLNOTECScale auto { get; set; } = new SOLNOTECScale();

		// Label to device value of each mode on offer
		public Dictionary<string, string> modes { get; set; } = new Dictionary<string, string>();
		public Dictionary<string, string> fanModes { get; set; } = new Dictionary<string, string>();
		public Dictionary<string, string> smartModes { get; set; } = new Dictionary<string, string>();
		public virtual void sendModeCommand(string mode) { }
		public virtual void sendFanCommand(string command) { }
		public virtual void sendSmartCommand(string command) { }
		public virtual void setHeatTemp(double temp) { }
		public virtual void setCoolTemp(double temp) { }
		public virtual void setAutoTemp(double temp) { }
		public virtual void sync() { }
		public override string ToString()
		{
			return $"{base.ToString()} currentTemp:{currentTemp} isCentigrade:{isCentigrade}";
		}
	}
}
