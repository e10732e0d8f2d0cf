/*
 * Packet filter that passes each incoming packet's words to an extractor-compressor and sends the
 * sections it produces out through the OUT pin. The extractor is built once, when the input
 * connection arrives, from the input format's record descriptors: a combined record selects
 * BY71CombExtractCompress, else a C5 record selects BY71C5ExtractCompress. Failing both,
 * BY71ExtractCompress gets the source IDs of every convolution and encoder record. Output buffers
 * move through SwapBuffers, which delivers a filled buffer and fetches an empty one, and both end
 * of stream and Stop call Close to flush what is queued. PanAngleCheckExample counts pan readings
 * that fall past the end of an angular range.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using melvania.lib;
using melvania.lib.Streaming;
using melvania.lib.StreamFormats;
using System.Linq;
using System.Numerics;

namespace melvania.sc.ScanStreaming {
  [DeclareInPin("IN", typeof(PacketInputPin), 50)]
  [DeclareBaseOutPin("OUT")]
  public partial class BY71_ECFilter : BasePacketFilter {
    /// <summary>
    /// 1&lt;&lt;20 = 1048576, set as the OUT pin's packet size.
    /// </summary>
    const int MaxSectLen = 1 << 20;

    public EncoderData m_EncoderData;

    protected RecType m_rType;
    bool m_isCompressed;
    double[][] m_areas;
    bool m_OnboardFilter;
    CheckPanAngleCallback m_AngleCallback;
    BYxxExtractCompress m_compressor=null;
    ulong m_Written;
    BaseOutputPin m_OutPin;

    public BY71_ECFilter(IFilterChain  _chain, ScanRecordParams sparm) : base("BY71_ExtractCompress",_chain){
      m_rType=sparm.rType;
      m_EncoderData = sparm._encData;
      // Record types from 1100 upward select compressed output.
      m_isCompressed = ((int)m_rType >= 1100);
      m_areas = sparm.areas;
      m_OnboardFilter = sparm.OnboardFilterAreas;
      m_AngleCallback = sparm.AngleCallback;
      m_OutPin = OutPins["OUT"] as BaseOutputPin;
    }

    public override void OnInPinAfterReceiveConnection(IPin _in){
      m_OutPin.Format = _in.Format;
      m_OutPin.m_PacketSize = MaxSectLen;
      // A later connection keeps the first extractor and its queued state.
      if(m_compressor == null) {
        CreateCompressor(_in.Format);
      }

    }
    void CreateCompressor(StreamFormatDescriptor fmt) {
      if(!(fmt is RecordStreamDescriptorV2)) throw new ApplicationException(
        string.Format("Incompatible StreamFormat Descriptor  {0}", fmt.GetType()));
      RecordStreamDescriptorV2 rd=(fmt as RecordStreamDescriptorV2);
    	ArrayList l=new ArrayList();

      CombinedRecordV2Descriptor comb = null;
      C5RecordV2Descriptor bits=null;
    	foreach(DictionaryEntry e in rd.Records){
    		// Entries of other types are ignored, and a combined descriptor wins over a C5 one.
    		object _ =e.Value as RecordFormatDescriptor;
    		if(_ is ConvolutionRecordV2Descriptor)
    			l.Add((int)(_ as ConvolutionRecordV2Descriptor).getSourceID);
    		else if(_ is EncoderRecordV2Descriptor)
    			l.Add((int)(_ as EncoderRecordV2Descriptor).getSourceID);
        else if(_ is CombinedRecordV2Descriptor) 
          comb = _ as CombinedRecordV2Descriptor;
        else if(_ is C5RecordV2Descriptor) 
          bits = _ as C5RecordV2Descriptor;
    	}
      {
        ProcessByteArray _swap = new ProcessByteArray(SwapBuffers);
        if(comb !=null) {
          BY71CombExtractCompress extComb = new BY71CombExtractCompress();
          IBY71Processor compressor = null;
          // Record types 1200-1299 use C4toC5Compressor.
          if((int)m_rType/100==12)
            compressor = new C4toC5Compressor();
          else
            compressor = new BY71Compressor(m_isCompressed);

          extComb.Init(comb,m_EncoderData,m_areas,_swap,(int)m_rType,compressor);
          this.m_compressor = extComb;
        }
        else if(bits != null) {
          BY71C5ExtractCompress extC5 = new BY71C5ExtractCompress();
          IBY71C5Process C5Compressor = new BY71C5Compress();
          int tag = (int)m_rType;
          // E.g. type 1105 gives tag 1205.
          tag = (tag % 100) + 1200;
          // With onboard filtering the areas are not applied here.
          extC5.Init(bits,m_EncoderData,m_OnboardFilter?null:m_areas,_swap,tag,C5Compressor);
          this.m_compressor = extC5;
        } else {
          int[] src=(int[])l.ToArray(typeof(int));
  
          BY71ExtractCompress ext = new BY71ExtractCompress();
          ext.Init(src,m_EncoderData,m_areas,_swap,(int)m_rType,new BY71Compressor(m_isCompressed));
          this.m_compressor = ext;
        }
        if(m_AngleCallback != null) {
          m_compressor.SetCheckPanAngle(m_AngleCallback);
        }
        {
          FramePaddingType _paddingType = rd.FramePadding;
          {
            int frameSize = rd.getFrameSize;
            {
              // Four padding quads per frame; BY71ExtractCompress uses them only for EndOfFrameV2
              // frames.
              int _NPadding = 4;
              m_compressor.SetPadding(_paddingType, frameSize, _NPadding);
            }
          }
        }
      }
    }

    PacketSample SwapBuffers(PacketSample buf, int len){
      // A null buffer, as on a section's first request, is not delivered; otherwise the filled
      // buffer goes out before a new one is fetched.
      if(buf != null) DeliverBuffers(buf,len);
      return AskBuffers();
    }

    PacketSample AskBuffers(){
      PacketSample _ = (PacketSample) m_OutPin.GetDeliveryBuffer();
      _.PayLoadCountBytes=0;
      return _;
    }

    void DeliverBuffers(PacketSample outbuff, int _outpos){
      // Lengths must be whole 4-byte words, so the rounding below leaves the value unchanged.
      if(_outpos % 4 != 0) throw new Exception("Wrong m_outpos: "+_outpos);
      _outpos = (_outpos+3) & ~3;
      outbuff.PayLoadCountBytes = (uint)_outpos;
      m_OutPin.Deliver(outbuff);
      m_Written += (uint)_outpos;
    }

    public override void Start(){
    }

    protected override bool ProcessEndOfStream(string name) {
      m_compressor.Close();
      return base.ProcessEndOfStream(name);
    }

    public override void Stop() {
      // For BY71ExtractCompress, a second Close finds no convolution item and no open section, and
      // does nothing.
      m_compressor.Close();
      base.Stop();
    }

    protected override bool ProcessSample(PacketSample _pkt) {
      uint _count = _pkt.PayLoadCountQuads;
      IWordMem _buf = _pkt;

      m_compressor.ProcessBuffer(_buf, _count);
      return true;
    }

    
    public override void PrintStatistics(System.IO.TextWriter _log){
      base.PrintStatistics(_log);
      m_compressor.PrintStatistics(_log);
    }
  }

 internal class PanAngleCheckExample{
   const int CNTR_LIMIT=10;

  double m_from, m_to;
  double m_middle;
  int m_cntr;
   
  internal PanAngleCheckExample(double fr, double to){
    m_from=fr;
    m_to=to;
    // Moves m_to into [m_from, m_from+360) so the range never wraps; e.g. 10 to 460 becomes 10 to
    // 100.
    m_to -= 360*Math.Floor((m_to-fr)/360);
    // Midpoint of the arc outside the range, placed one turn down; e.g. a range of 10 to 100 gives
    // -125.
    m_middle=(m_from+m_to-360)/2;
    m_cntr=0;
  }
   internal void CheckPanAngle(double v){
     // Maps v into [m_middle, m_middle+360): values past m_to but short of the outside midpoint
     // stay at or above m_to and count, and values before m_from drop below it and are ignored.
     // E.g. for 10-100, 150 counts, while 300 becomes -60 and is ignored.
     double shift=(v-m_middle)/360;
     v -= 360 * Math.Floor(shift);
     if(v<m_to) return;
     m_cntr++;
     // The counter is never reset, so ten such readings in total, not ten in a row, call StopPass.
     if(m_cntr>=CNTR_LIMIT) StopPass();
   }
   
   void StopPass(){
   }

 }
}
