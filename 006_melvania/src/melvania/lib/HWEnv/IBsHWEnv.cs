/*
 * A parameterless error callback and a contract for read-write status text.
 */
namespace melvania.lib.HWEnv
{	
	public delegate void ErrorCallBack();
	public interface IStatusText
	{	string StatusText {get; set;} 
	}
}
