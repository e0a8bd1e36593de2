/*
 * Holds one extra sensor listed by a weather device, with its kind and latest readings, and
 * formats them as one slash-separated line.
 */
namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECWeatherSensor
	{
		public string id { get; set; } = string.Empty;
		public string name { get; set; } = string.Empty;
		public SOLNOTECWeatherSensorKind kind { get; set; }
		public bool isPresent { get; set; } = false;
		public double temperature { get; set; } = 0;
		/// <summary>
		/// Starts at -1 rather than 0, unlike the other readings.
		/// </summary>
		public long humidity { get; set; } = -1;
		public double value { get; set; } = 0;
		public bool isWet { get; set; } = false;
		public override string ToString()
		{
			return $"{id} / {name} / {kind} / {(isPresent ? string.Empty : "NOT PRESENT")} / {temperature} / {humidity} / {value} / {isWet}";
		}
	}
}
