// Support for server and client distributed async call
namespace melvania.sc.MelraVex.SLSupport
{
	/// <summary>
	/// Holds no state or behaviour.
	/// </summary>
	public class AsyncTask
	{
		public AsyncTask()
		{
		}
	}
}
