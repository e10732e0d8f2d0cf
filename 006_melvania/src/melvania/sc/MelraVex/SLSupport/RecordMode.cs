/*
 * Lists the five ways scan data can be recorded.
 */
namespace melvania.sc.MelraVex.SLSupport
  {
  public enum RecordMode
    {
    Dump,
		Aggregate,
		AggregateC,
    StreamToFile,
    DumpWithFormat,
    }
  }
