namespace LedInternal
{
	/// <summary>
	/// Summary description for PictureMemory.
	/// </summary>
	public class PictureMemory
	{
		/// <summary>
		/// Holds no state and no behaviour.
		/// </summary>
		public PictureMemory()
		{
		}
	}
}
