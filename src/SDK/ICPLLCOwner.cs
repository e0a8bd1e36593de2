namespace SOLNOTEC.SDK
{
	/// <summary>
	/// The host that owns the lists a driver shows; the host hands it in.
	/// </summary>
	public interface ICPLLCOwner
	{
	}
}
