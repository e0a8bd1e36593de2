using System;
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Each has* flag says whether its group of readings is valid. When a flag is false, its
	/// readings keep their zero defaults, which are not real measurements.
	/// </summary>
	public class SOLNOTECWeatherDevice : SOLNOTECSensorDevice
	{
		// Support for wind vector measurements
		public bool hasWind { get; set; } = false;

		// Speed (m/s)
		public double windSpeed { get; set; } = 0;

		// Gust Speed (m/s)
		public double windGust { get; set; } = 0;

		// Lull Speed (m/s)
		public double windLull { get; set; } = 0;

		// Heading (0-359, 0 being North)
		public long windDirection { get; set; } = 0;

		// Support for rain related readings
		public bool hasRain { get; set; } = false;

		// Raining?
		public bool isRaining { get; set; } = false;

		// Rain Rate (mmHr)
		public double rainRate { get; set; } = 0;

		// Rain Today (mm)
		public double rainToday { get; set; } = 0;

		// Support for UV related measurements
		public bool hasUV { get; set; } = false;

		// UV Index
		public double uv { get; set; } = 0;

		// Support for Solar radiation
		public bool hasSolarRadiation { get; set; } = false;

		// Solar Radiation in W/m^2
		public long solarRadiation { get; set; } = 0;

		// Support for detecting lightning activity
		public bool hasLightning { get; set; } = false;

		// Distance in km for the last strike
		public long lightningDistance { get; set; } = 0;

		// Count of strikes that have occurred since
		// last reboot
		public long lightningCount { get; set; } = 0;
		/// <summary>
		/// Time of the last strike. DateTime.MinValue means none has been recorded.
		/// </summary>
		public DateTime lightningTime { get; set; } = DateTime.MinValue;

		// Power availability
		public bool hasBattery { get; set; } = false;
		public double batteryVolts { get; set; } = 0;

		// Forecast availability
		public bool hasForecast { get; set; } = false;
		public string conditions { get; set; } = string.Empty;
		/// <summary>
		/// The lists start empty rather than null, so callers can count and enumerate them without
		/// checks.
		/// </summary>
		public List<SOLNOTECWeatherForecast> forecast { get; set; } = new List<SOLNOTECWeatherForecast>();

		// When was the last time the forecast 
		// was updated
		public DateTime updated { get; set; } = DateTime.MinValue;

		// Support for weather alerts
		public bool hasAlerts { get; set; } = false;
		public List<SOLNOTECWeatherAlert> alerts { get; set; } = new List<SOLNOTECWeatherAlert>();

		// Support for 3rd party sensors
		public bool hasSensors { get; set; } = false;
		public List<SOLNOTECWeatherSensor> sensors { get; set; } = new List<SOLNOTECWeatherSensor>();

		// Is the barometer reading station pressure?
		public bool isStationPressure { get; set; } = false;

		// Support for measuring station elevation
		public bool hasElevation { get; set; } = false;

		public double elevation { get; set; } = 0;

		public override string ToString()
		{
			return
				$@"ID: {ID}
Name: {Name}
Temp: {(hasTemperature ? $"{temperature}" : "<none>")}
Humidity: {(hasHumidity ? $"{humidity}" : "<none>")}
Wind: {(hasWind ? $"{windSpeed} m/s (Gust: {windGust} m/s) / {windDirection}°" : "<none>")}
Rain: {(hasRain ? $"{isRaining} ({rainToday} mm)" : "<none>")}
Lightning: {(hasLightning ? $"{lightningCount} ({lightningDistance} km)" : "<none>")}
Forecast: {forecast.Count}
";
		}
	}
}
