namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// A device that measures temperature and/or humidity. When a has* flag is false, its reading
	/// keeps its zero default, which is not a real measurement.
	/// </summary>
	public class SOLNOTECSensorDevice : SOLNOTECBaseDevice
	{
		public bool hasTemperature { get; set; } = false;
		public double temperature { get; set; } = 0;
		public bool hasHumidity { get; set; } = false;

		// Relative humidity (%)
		public double humidity { get; set; } = 0;
	}
}
