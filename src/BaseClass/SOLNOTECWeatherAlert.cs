using System;

namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// Data holder for one alert. Strings default to empty, never null, so ToString and comparisons
	/// need no null checks.
	/// </summary>
	public class SOLNOTECWeatherAlert
	{
		// The unique identifer for this alert
		public string id { get; set; } = string.Empty;

		// The name of the event (Ex: 'Severe Thunderstorm Warning')
		public string eventName { get; set; } = string.Empty;

		// A description of the alert
		public string headline { get; set; } = string.Empty;

		// The severity code of the alert (Ex: 'Minor')
		public string severity { get; set; } = string.Empty;

		// The starting date and time for the alert
		public DateTime start { get; set; } = DateTime.MinValue;

		// The ending time for the the alert
		public DateTime end { get; set; } = DateTime.MinValue;
		/// <summary>
		/// An unset start or end prints as DateTime.MinValue rather than blank.
		/// </summary>
		public override string ToString()
		{
			return $"{eventName}:{severity} - {start} / {end}";
		}
	}
}
