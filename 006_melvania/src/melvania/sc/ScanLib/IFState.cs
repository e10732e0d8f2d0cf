using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
	/// <summary>
	/// A frequency state of any synthesiser plan.
	/// </summary>
	public interface IFState : IFreqStateSetter
	{
	}

	/// <summary>
	/// Marks the functional block of the communication board.
	/// </summary>
	public interface IFBCommunicationBlock
	{
	}
}
