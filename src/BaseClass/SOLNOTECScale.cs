namespace SOLNOTEC.BaseClass
{
	/// <summary>
	/// A value with the range and step it may be set in.
	/// </summary>
	public class SOLNOTECScale
	{
		public double min { get; set; } = 0;
		public double max { get; set; } = 0;
		public double step { get; set; } = 0;
		public double value { get; set; } = 0;
	}
}
