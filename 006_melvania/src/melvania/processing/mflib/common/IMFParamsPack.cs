namespace melvania.processing.mflib.common
{
	/// <summary>
	///  A job for MFProject.BuildPack (a point cloud or a picture)
	/// </summary>
	public interface IMFParamsPack
	{
	}
}
