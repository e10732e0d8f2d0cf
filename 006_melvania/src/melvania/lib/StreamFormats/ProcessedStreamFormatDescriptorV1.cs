using System;

namespace melvania.lib.StreamFormats
{
  /// <summary>
  /// Basic Processed Data Stream format implementation
  /// </summary>
  [Serializable]
  public class ProcessedStreamFormatDescriptorV1 : StreamFormatDescriptorV1
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public ProcessedStreamFormatDescriptorV1() 
        : base(StreamType.Converted) 
    {}
  }

  /// <summary>
  /// Chart data format interface
  /// </summary>
  [Serializable]
  public class ChartStreamFormatDescriptorV1 : ProcessedStreamFormatDescriptorV1
  {
    /// 
    /// Chart data format interface
    /// <param name="_min">data min</param>
    /// <param name="_max">data max</param>
    public ChartStreamFormatDescriptorV1(double _min,double _max)
    {
      // Captured range used for scaling the chart data.
      m_Min=_min;
      m_Max=_max;
    }

    /// <summary>
    /// Captured scaling data
    /// </summary>
    public double m_Min;
    /// <summary>
    /// Captured scaling data
    /// </summary>
    public double m_Max;
  }



}
