namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// What a SOLNOTECWeatherSensor measures: one kind for each of its readings.
	/// </summary>
	public enum SOLNOTECWeatherSensorKind
	{
		Temperature,
		Humidity,
		Value,
		Wet
	}
}
