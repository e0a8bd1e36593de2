/*
 * Holds one forecast entry: date, conditions, icon, high and low temperatures and precipitation
 * chance, each defaulting to empty or zero.
 */
using System;

namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECWeatherForecast
	{
		public DateTime date { get; set; } = DateTime.MinValue;
		public string conditions { get; set; } = string.Empty;
		public string icon { get; set; } = string.Empty;

		// Low/high temperatures
		public double high { get; set; } = 0;
		public double low { get; set; } = 0;

		// Percentage chance of precipitation
		public long precipChance { get; set; } = 0;
		public override string ToString()
		{
			// High is printed before low, joined by '@'.
			return $"{date} - {conditions} - {high}@{low} - {precipChance}%";
		}
	}
}
