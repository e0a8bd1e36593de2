namespace SOLNOTEC.SDK.Extension
{
	/// <summary>
	/// A plain list of number buttons named after item, shown for owner.
	/// </summary>
	public class CPLLCSDKExtensionUIButtonList
	{
		protected readonly ICPLLCOwner owner;
		protected readonly string coverType;
		protected readonly int size;
		protected readonly string item;
		protected readonly int number;
		public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string coverType, int size, string item, int number)
		{
			this.owner = owner;
			this.coverType = coverType;
			this.size = size;
			this.item = item;
			this.number = number;
		}
	}
}
