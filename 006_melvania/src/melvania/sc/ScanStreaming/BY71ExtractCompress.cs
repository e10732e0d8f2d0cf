/*
 * Turns a stream of 32-bit record words into compressed scan sections. Each record header is a
 * negative word whose bits 16-23 pick a source, and the record's payload is copied into a
 * fixed-size ring queue for that source. Once a queue holds MaxQueueLen items, CompleteLayer takes
 * the earliest convolution time across the convolution queues, emits one output layer with every
 * convolution sample at that time plus the encoder samples up to it, and pops them. Sections are
 * opened and closed on the IBY71Processor as the angular mask allows or its buffer fills, and
 * m_swap hands each filled buffer on and returns a fresh one. Init must run before ProcessBuffer,
 * SetPadding before the first padded buffer, and Close after the last buffer to flush the queues
 * and any open section.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using melvania.lib;
using melvania.lib.Streaming;
using System.Text;
using melvania.lib.StreamFormats;
using System.ServiceModel;
using System.Numerics;
using System.Linq;

namespace melvania.sc.ScanStreaming{
  public unsafe class BY71ExtractCompress : BYxxExtractCompress{
    const short m_BaseConvID=128;
    const short m_BaseEncID=64;
    /// <summary>
    /// Capacity of every source queue in items; filling one forces CompleteLayer, so at most this
    /// many records per source wait for the slower sources.
    /// </summary>
    const int MaxQueueLen=14;
    /// <summary>
    /// Payload ints per queued item, not counting the trailing time word: a convolution item is 5
    /// ints and an encoder item 2, and a header's length field must be one more than that.
    /// </summary>
    const int ConvPLLen=4;
    const int EncPLLen=1;

    /// <summary>
    /// Filler word: where a header is expected it is counted in NNotWritten and skipped, and it is
    /// also accepted as valid padding.
    /// </summary>
    public const uint SpecialWord = 0x81FE0000;

    /// <summary>
    /// Angular resolution: a full turn of pan or mirror maps to 1024 bins in CheckMask and in the
    /// area bitmap.
    /// </summary>
    const int LPBUF=1024;

    /// <summary>
    /// Indexed by a header's source byte: -1 for an unregistered source, otherwise the source's
    /// queue index, with convolutions first and encoders after them.
    /// </summary>
    int[] m_DeviceMap;
    int m_NConv, m_NEnc;
    int m_tag;
    int m_npMirror;
    int m_npPan;
  
    /// <summary>
    /// One row per pan bin, holding one bit per mirror bin; a null row rejects every mirror angle
    /// at that pan.
    /// </summary>
    BitArray[] m_Areas;
    int m_axr;
    double[][] m_initareas;

    ProcessByteArray m_swap;
    PacketSample m_buffer;
    

    // Angle Check
    CheckPanAngleCallback m_PanAngleCallback=null;

    // Padding
    private FramePaddingType m_PaddingType;
    private int m_FrameSize;
    private int m_NPaddingQuads;
    private int m_PaddingPtr=0;

    RQueue[] m_Que;
    MemI m_QueBuf;
    /// <summary>
    /// Per convolution, the head item taking part in the current layer, or null when its head is
    /// later or its queue is empty.
    /// </summary>
    int*[] m_QProc;
    /// <summary>
    /// m_IndBase[i] is -1 for source ID 128 and i for every other convolution; bits 1 and 2 of
    /// m_Sign negate X and the base angle in CompleteLayer, and BuildBackMap sets every entry to 0.
    /// </summary>
    int[] m_IndBase;
    int[] m_Sign;
    int[] m_PrepPoint;

    /// <summary>
    /// Payload words still to read for the current record; a non-zero value between calls means the
    /// record continues in the next buffer.
    /// </summary>
    int m_Cntr;
    int m_curDev;
    /// <summary>
    /// Write position in the queue slot of the current record, or null while that record's words
    /// are being skipped.
    /// </summary>
    int *m_curPtr;

    short m_LastOrder;

    IBY71Processor m_Compress;
    bool m_RunSect;

    int[] m_NoEncoder;
    int[] m_MaxNoEncoder;

    /// <summary>
    /// Latest pan reading, kept across layers and sections.
    /// </summary>
    int lastPan;
    bool m_LastPanWritten;

/* ------------------------
 *    Statistics
 ------------------------*/
    int NInpRec, NInpBuf, NOutRec, NOutBuf;
    int NZeroes, NLost, NAlien, NAlienEnc
      , NCbus, NShort, NWrongLen, NWrongPadding
      , NSpoiledPadding, NCorrectedPadding;
    int NSkippedEnc, NIncomplete;
    int NFilteredPoints;
   
    /// <summary>
    /// Static, so all instances share these order-jump counts and each constructor resets them:
    /// index 0 repeated order, 1 gaps of 2-7, 2 gaps of 8-63, 3 gaps of 64 and more, 4 backward
    /// steps.
    /// </summary>
    static int[] NJump=new int[5];
    public static int EncoderWarnings=0;
    public static int ConvolutionWarnings=0;
    public static int NNotWritten;

    SrcStat[] SStat;

    /// <summary>
    /// Resets the static warning and jump counters that every instance shares.
    /// </summary>
    public BY71ExtractCompress(){
      EncoderWarnings = 0;
      ConvolutionWarnings = 0;
      NNotWritten = 0;
      for(int i=0; i< NJump.Length; i++) NJump[i]=0;
    }

    public static int[] Jumps{
      get { return NJump; }
    }

    public void Init(int[] sources, EncoderData _EncoderData, double[][] areas, ProcessByteArray fswap, int tag, IBY71Processor _process){

      m_npMirror = _EncoderData.EncMirror;
      m_npPan = _EncoderData.EncPan;
      m_axr = (int)Math.Round(_EncoderData.AXR / 32768.0 * LPBUF);

      // Calculate boundaries of scanning areas

      if(areas != null && areas.Length!=0){
        // Kept only so that PrintStatistics can print the areas.
        this.m_initareas = (double[][]) areas.Clone();
        m_Areas = EncoderData.GetAngularMaskBits(_EncoderData,areas,LPBUF,64,192);
      }
      m_swap = fswap;
      m_buffer = null;
      m_tag=tag;
 
      // BuildBackMap must run first: it sets m_NConv and m_NEnc, which size the queues and every
      // array below.
      BuildBackMap(sources);
      InitQue();

      m_QProc = new int*[m_NConv];
      m_PrepPoint = new int[4];
      m_Compress = _process;
      m_RunSect = false;
      m_Cntr = 0;
      NInpRec = NInpBuf = NOutBuf = NOutRec = 0;
      NZeroes = NLost = NAlien = NAlienEnc = NCbus = NShort = NWrongLen = 0;
      NWrongPadding = NSpoiledPadding = NCorrectedPadding = 0;
      NSkippedEnc = NIncomplete = 0;
      NNotWritten = 0;
      NFilteredPoints = 0;

      SStat = new SrcStat[m_NConv+m_NEnc];
      m_NoEncoder = new int[m_NEnc];
      m_MaxNoEncoder = new int[m_NEnc];
      // Convolution statistics take slots 0 to m_NConv-1 and encoder statistics the rest, in queue
      // order.
      for(int i=0; i<m_NConv+m_NEnc; i++) SStat[i].Init();
    }

    public void SetCheckPanAngle(CheckPanAngleCallback chk){
      m_PanAngleCallback=chk;
    }

    public void SetPadding(FramePaddingType _paddingType, int _FrameSize, int _NPadding) {
      m_PaddingType = _paddingType;
      m_FrameSize = _FrameSize;
      m_NPaddingQuads = _NPadding;
    }

    /// <summary>
    /// Without EndOfFrameV2 padding the whole buffer is parsed as one chunk. Otherwise m_PaddingPtr
    /// keeps the position inside the current frame across calls. The loop then alternates a data
    /// chunk of at most m_FrameSize-m_NPaddingQuads words with the padding that follows it. E.g.
    /// frame 1024, 4 padding quads, 2048 words, m_PaddingPtr 0: words 0-1019 are parsed, 1020-1023
    /// skipped, 1024-2043 parsed and 2044-2047 skipped, leaving m_PaddingPtr at 0.
    /// </summary>
    public void ProcessBuffer(IWordMem _buf, uint _count){
      NInpBuf++;
      int ptr=0;
      if(m_PaddingType != FramePaddingType.EndOfFrameV2) {
        ProcessBuf1(_buf, 0, (int)_count);
        return;
      }

      while(true) {
        // The maximum chunk which can be processed without adjusting pading pointer
        int loclen = Math.Min((int)_count-ptr, (m_FrameSize-m_NPaddingQuads) - m_PaddingPtr);
        if(loclen>0) {
          // Length of padding at the end of a chunk
          int Paddinglen = Math.Min((int)_count-(ptr+loclen), m_NPaddingQuads);
          // Check that this padding is okay
          bool isSelfcorrected = false;
          for(int i=0; i<Paddinglen; i++) {
            // Padding must be 0 or SpecialWord; each other word counts in NSpoiledPadding, and the
            // chunk counts once in NWrongPadding.
            if(_buf[ptr+loclen+i] !=0 && _buf[ptr+loclen+i]!=SpecialWord) { 
              NSpoiledPadding++;
              isSelfcorrected = true;
            }
          }
          if(isSelfcorrected) NWrongPadding++;
          // The third argument is an end index, not a length.
          ProcessBuf1(_buf, ptr, ptr+loclen);        
          ptr += loclen;
          m_PaddingPtr += loclen;
        }
        if(ptr==_count) break;
        // Skips the padding, or its remainder when the previous buffer ended inside it; the modulo
        // brings m_PaddingPtr back to 0 at a frame end.
        loclen = Math.Min((int)_count-ptr, m_FrameSize - m_PaddingPtr);
        ptr += loclen;
        m_PaddingPtr = (m_PaddingPtr+loclen) % m_FrameSize;
      }
      
    }
    
    /// <summary>
    /// Parses words from ptr up to the end index _count; a record left unfinished by the previous
    /// call is completed first, from the start of this range.
    /// </summary>
    unsafe void ProcessBuf1(IWordMem _buf, int ptr,  int _count){
      // Cntr>0 - it was the end of the previous buffer; 
      // write items from current buffer to the end of previous record
      if(m_Cntr>0) ptr = FinishRecord(_buf,_count,ptr);
      for( ;ptr<_count;){
        // Until the first record has been stored, non-negative words are dropped without being
        // counted; after that, each non-header word lands in one of the counters below.
        m_curPtr = null;

        // Check that the previous record has been written
        if(m_Cntr != 0) throw new Exception("Internal error (Cntr!=0) in ExtractCompress");
        // Get next integer

        int ho=(int)_buf[ptr++];
        // First 2 Quads are not zeroes
        if(NInpRec !=0 || ho < 0 ){

          // Check special value -2113994752;
          if(ho == unchecked((int) SpecialWord)) {
            NNotWritten++;
            continue;
          }
          
          // Check zero
          if(ho==0){
            NZeroes++;
            continue;
          }

          // Check information frame
          if(ho > 0){
            // A positive word where a header is expected is counted and skipped, so parsing
            // resumes at the next negative word.
            NLost ++;
            continue;
          }
          
          // Here we have a regular record
          short order= (short)ho;
          // The low 16 bits are a running order number; a step other than +1 is bucketed by its
          // signed 16-bit difference, so a wrap from 32767 to -32768 counts as a normal step.
          if(NInpRec != 0 && order!=(short)(m_LastOrder+1)){
            short diff = (short)(order - m_LastOrder);
            if(diff < 0) NJump[4]++;
            else if(diff == 0) NJump[0]++;
            else if(diff >= 64) NJump[3]++;
            else if(diff >= 8) NJump[2]++;
            else NJump[1]++;
          }
          m_LastOrder=order;

          // Bits 16-23 give the source ID and bits 24-30 the record length including the header;
          // e.g. header 0x86800005 gives source 0x80, length 6 and order 5.
          int arch = (ho>>16) & 255;
          int len = (ho>>24) & 127;
          m_curDev = m_DeviceMap[arch];
          // First 2 quads preceed inside record
          if(len<2){
            // Lengths 0 and 1 leave no payload, so the header is dropped.
            NShort++;
          } else {
            // Payload words after the header; they are skipped when the source is unknown or the
            // length does not match its item size.
            m_Cntr = len-1;
            if(m_curDev < 0){ // Device not in the list
              // Unknown encoders are sources 64 and 65, and source 0x55 is counted separately.
              if((arch & ~1)== 64) NAlienEnc++;
              else if(arch==0x55) NCbus++;
              else NAlien++;
            } 
            else { // Device in the list
              RQueue q=m_Que[m_curDev];
              // A mismatched length would misalign the queue, so the record is skipped as if its
              // source were unregistered.
              if(q.LItem!=m_Cntr) {NWrongLen ++; m_curDev=-1;}
              else m_curPtr = q.Alloc();
            }
            ptr = FinishRecord(_buf,_count,ptr);
          }
        }
      }
    }

    /// <summary>
    /// Copies or skips up to m_Cntr words from ptr and returns the next position; when the range
    /// ends first, m_Cntr and m_curPtr carry the state into the next call.
    /// </summary>
    unsafe int FinishRecord (IWordMem _buf, int _count, int ptr){
      if(m_curDev<0){
        int len=Math.Min(m_Cntr, _count-ptr);
        m_Cntr -= len;
        return ptr+len;
      }
      while(m_Cntr>0 && ptr<_count) {
        int val=(int)_buf[ptr++];
        // A negative word starts a new record: the partly filled slot is given back with Drop, and
        // ptr is moved back so that the caller parses that word as a header.
        if(val<0) {
          m_Que[m_curDev].Drop(); m_Cntr=0;
          return ptr-1;
        }
        *(m_curPtr++)=val;
        m_Cntr--;
      }
      if(m_Cntr>0) return ptr;
      // Collect statistics
      int ktime =*(m_curPtr-1);
      SStat[m_curDev].AddTime(ktime<<1,1);
      m_curPtr = null;   

      NInpRec++;
      const int MaxQLen=MaxQueueLen;
      // A full queue forces layers out until it has room. When every convolution queue is empty,
      // CompleteLayer returns false; this queue must then be an encoder queue, and its oldest item
      // is dropped instead.
      RQueue q=m_Que[m_curDev];
      while(q.Count==MaxQLen ) {
        bool flag=CompleteLayer();
        if(!flag){
          q.Pop();
          NSkippedEnc++;
          break;
        }
      }          
      return ptr;
    }

    /// <summary>
    /// Builds one output layer at the earliest convolution time and returns false only when every
    /// convolution queue is empty.
    /// </summary>
    unsafe bool CompleteLayer (){
      int ktime=-1;
      int btime;
      RQueue m_qbase;

      RQueue m_conv;
      for(btime=0; btime<m_NConv; btime++){
        m_conv=m_Que[btime];
        if(m_conv.Count==0) continue;
        // Times are shifted left one bit and compared by the sign of their difference, so the
        // earliest time is still found when the low 31 bits wrap around.
        int curtime=m_conv.GetFirstTime()<<1;
        if(ktime==-1 || (curtime-ktime)<0) ktime=curtime;
      }
      if(ktime ==-1) return false;

      // Check scan area
      RQueue m_enc=null;
      bool apply=true;
      if(m_NEnc>=2){
        // Encoder 1 supplies the pan angle: its low 24 bits, sign-extended by the shift pair, go
        // to lastPan and reach the callback in degrees, e.g. 1024 of m_npPan 4096 gives 90.
        m_enc = m_Que[m_NConv+1];
        if(m_enc.Count !=0){
          lastPan = (*m_enc.GetFirst()<< 8) >> 8;
          if(m_PanAngleCallback != null) {
            double Pan = (double)lastPan * 360 / m_npPan;
            m_PanAngleCallback(Pan);
          }
        }
        if(m_Areas!=null){ // Angular filter
          // With an angular filter the current section state is kept, unless encoder 0 has a
          // reading no later than this layer; in that case the pan and that reading are looked up
          // in the mask.
          apply = m_RunSect;
          m_enc = m_Que[m_NConv];
          if(m_enc.Count != 0){
            int etime = m_enc.GetFirstTime()<<1;
            if((ktime-etime)>=0) {
              int mirr = (*m_enc.GetFirst()<< 8)>> 8;
              apply = CheckMask(lastPan, mirr);
            }
          }
        }
      }
      //      Check that current section does not overflow buffers
      if(m_RunSect && m_Compress.IsFull()) {
        int newsize=m_Compress.CloseSection();
        m_buffer=m_swap(m_buffer, newsize);
        m_RunSect=false;
      }

      //      Open new section if necessary
      if(!m_RunSect && apply){
        NOutBuf++;
        // The first buffer is requested by passing null and size 0 to m_swap.
        if(m_buffer == null) m_buffer = m_swap(m_buffer, 0);
        m_Compress.InitBuffer((byte*)(void*)m_buffer.GetIntPtrBuf(), m_buffer.SizeBytes);
        m_Compress.StartSection(m_tag,m_NConv,m_NEnc,m_npMirror,m_npPan,(400));
        m_Compress.SetSectionType(-1); // Scan Data Section
        m_RunSect=true;
        m_LastPanWritten=false;
      }

      // Check all queues
      if(m_RunSect){
        NOutRec++;
        // The unsigned shift restores the original 31-bit time.
        m_Compress.AddTime((int)((uint)ktime>>1));
        bool isFull=false;
        for(btime=0; btime<m_NConv; btime++){
          m_conv=m_Que[btime];
          // Only heads whose time equals the layer time join this layer; later heads wait for a
          // later layer.
          if(m_conv.Count==0 || (m_conv.GetFirstTime()<<1)!=ktime) 
          {m_QProc[btime]=null; continue;}
          int *ptr=m_conv.GetFirst();

          m_QProc[btime]=ptr;
          isFull = true;
        }
        if(!isFull) throw new Exception("Empty convolution record!"); 
       
        bool isDirty=false;
        for(int i=0; i<m_NConv; i++){
          int *ptr = m_QProc[i];
          int ibase = m_IndBase[i];
          int sign = m_Sign[i];
          // A convolution without a sample at this time, or whose base lacks one, is written as
          // empty and marks the layer incomplete.
          if(ptr == null || (ibase>=0 && m_QProc[ibase] == null)) {
            m_Compress.AddEmptyConvolution(i);
            isDirty=true;
          } else if(ibase==i && sign == 0){
            m_Compress.AddConvolution(i,ptr[3],ptr[2],ptr[1],ptr[0]);
          } else {
            // Otherwise F and X come from this item, with X negated by sign flag 1. With no base
            // (ibase -1, source 128) the angles are the constants 327680000 and 0. With a base
            // they are the base's word 1 and its word 0, the latter negated by flag 2.
            int F1=ptr[3];
            int X1= (sign & 1)==0 ? ptr[2] : -ptr[2];
            int Alfa1=327680000;
            int Alfa2 = 0;
            if(ibase>=0){
              Alfa1 = m_QProc[ibase][1];
              Alfa2=((sign & 2)==0) ? *(m_QProc[ibase]):-*(m_QProc[ibase]);
            }
            m_Compress.AddConvolution(i, F1,X1,Alfa1,Alfa2);
          }
        }
        for(int i=0; i< m_NConv; i++){
          if(m_QProc[i]!=null) m_Que[i].Pop();
        }
        if(isDirty) NIncomplete++;

        for(int which=0; which<m_NEnc; which++){  
          m_enc = m_Que[which+m_NConv];
          int enctime=-1;
          int encmirror=0;
          // Every encoder item up to the layer time is consumed, and each one before the last
          // counts as skipped. Only the last is written, as its offset in ticks before the layer
          // time plus its sign-extended 24-bit value. E.g. a layer at 1000 with items at 990 and
          // 996 writes offset 4 and counts one skip.
          while(m_enc.Count!=0){
            int encarrtime = (m_enc.GetFirstTime()<<1);
            if((ktime-encarrtime)<0) break;
            if(enctime >=0) NSkippedEnc++;
            enctime = ((ktime-encarrtime)>>1);
            encmirror =(*m_enc.GetFirst() << 8)>> 8;
            // Push it away
            m_enc.Pop();
          }
          // Set up almost identical mirror position in case of no encoder pulse
          if(which==1 && !m_LastPanWritten && (lastPan)!=0) {
            enctime=0;
            encmirror=lastPan;
            m_LastPanWritten=true;
          }
          // Write or process event
          if(enctime <0) {
            // m_NoEncoder counts consecutive layers without a reading, and m_MaxNoEncoder keeps
            // the longest run for the statistics.
            m_Compress.AddEmptyEncoder(which);
            m_NoEncoder[which]++;
            m_MaxNoEncoder[which] = Math.Max(m_MaxNoEncoder[which], m_NoEncoder[which]);
          }
          else {
            m_Compress.AddEncoder(which,enctime,encmirror);
            m_NoEncoder[which]=0;
          }
        } // Encoders
        // A layer rejected by the mask is still written to the running section, which is then
        // closed.
        if(!apply) {
          int newsize=m_Compress.CloseSection();
          m_buffer=m_swap(m_buffer, newsize);        
          m_RunSect=false;
        }
      } else {
        // Leave scan area; drop signals
        for(int i=0; i<m_NConv; i++){
          // Outside the area the layer's samples are popped without output, selected exactly as in
          // the written path.
          m_qbase=m_Que[i];
          if(m_qbase.Count==0 || (m_qbase.GetFirstTime()<<1)!=ktime) continue;
          m_qbase.Pop();
        }
        for(int which=0; which<m_NEnc; which++){
          m_qbase = m_Que[which+m_NConv];
          while(m_qbase.Count!=0){
            int etime = (m_qbase.GetFirstTime()<<1);
            if((ktime-etime)<0) break;
            m_qbase.Pop();
          }
        }
        NFilteredPoints ++;
      }  
      return true;
    }
    
    /// <summary>
    /// Drains layers until no convolution item is queued, then closes any open section and hands
    /// its buffer on through m_swap.
    /// </summary>
    public void Close(){
      while(CompleteLayer()) 
      {}
      if(m_RunSect) {
        int newsize=m_Compress.CloseSection();
        m_buffer=m_swap(m_buffer, newsize);        
        m_RunSect=false;
      }
    }

    /// <summary>
    /// Registered convolutions (IDs 128-191) get queue indices from 0 in ID order, and registered
    /// encoders (IDs 64-127) get the indices after them, so encoder 0 is the lowest registered
    /// encoder ID. A duplicate ID is numbered once.
    /// </summary>
    void BuildBackMap(int[] sources){
      m_DeviceMap = new int[256];
      for(int i=0; i<256; i++) m_DeviceMap[i]=-1;

      foreach (int id in sources) m_DeviceMap[id] = 0;
      int cur=0;
      for(int i=m_BaseConvID; i<m_BaseConvID+64; i++)
        if(m_DeviceMap[i]==0)
          m_DeviceMap[i] = cur++;
      m_NConv=cur;

      for(int i=m_BaseEncID; i<m_BaseEncID+64; i++)
        if(m_DeviceMap[i]==0)
          m_DeviceMap[i] = cur++;
      m_NEnc = cur-m_NConv;

      m_IndBase=new int[m_NConv];
      m_Sign = new int[m_NConv];

      for(int id=m_BaseConvID; id<m_BaseConvID+64; id++){
        int iv=m_DeviceMap[id];
        if(iv<0) continue;
        m_Sign[iv]=0;
        m_IndBase[iv] = (id==m_BaseConvID)? -1: iv;
      }
    }

    /// <summary>
    /// All queues share one MemI block cut into consecutive slices; e.g. 2 convolutions and 2
    /// encoders need (2*5+2*2)*14 = 196 ints.
    /// </summary>
    unsafe void InitQue(){
      m_Que = new RQueue[m_NConv+m_NEnc];
      int len = (m_NConv*(1+ConvPLLen) + m_NEnc*(1+EncPLLen))*MaxQueueLen;
      m_QueBuf = new MemI (len);
      int* bu = (int*) m_QueBuf._GetBuf();
      
      int cur = 0;
      for(int i=0; i<m_NConv; i++){
        m_Que[i] = new RQueue(1+ConvPLLen,MaxQueueLen,bu+cur);
        cur+=(1+ConvPLLen)*MaxQueueLen;
      }
      for(int i=0; i<m_NEnc; i++){
        m_Que[i+m_NConv]= new RQueue(1+EncPLLen,MaxQueueLen,bu+cur);
        cur+=(1+EncPLLen)*MaxQueueLen;
      }
    }

    bool CheckMask(int cpan, int cmirr){
      // Pan and mirror readings become bins of a 1024-bin turn, and & 0x3ff wraps values beyond a
      // turn and negative ones, e.g. a pan of -m_npPan/4 gives bin 768.
      int Ang1 = (int)((cpan /(double)m_npPan) * LPBUF) & 0x3ff;
      if(m_Areas[Ang1]==null) return false;
      int Ang2 = (int)((cmirr/(double)m_npMirror) * LPBUF)& 0x3ff;
      return m_Areas[Ang1][Ang2];
    }

    public static string WMSG(bool b){
      if(b) return "Warning,";
      return "";
    }

    /// <summary>
    /// Interval limits are 392 ticks for convolutions, 6000 for encoder 0 and 50000 for the other
    /// encoders. Each failed check, each run of more than 1000 layers without an encoder reading,
    /// and more than two order jumps raise the static warning counters.
    /// </summary>
    public void PrintStatistics(System.IO.TextWriter _log){
      _log.WriteLine(" Extract and Compress: ");
      _log.WriteLine("  Input Buffers: {0}, Input Records: {1}", NInpBuf, NInpRec);
      _log.WriteLine("  Output Buffers: {0}, Output Records: {1}",NOutBuf, NOutRec);
      _log.WriteLine("  Incomplete Output Records: {0}",NIncomplete);
      _log.WriteLine("  Skipped Encoder Records: {0}",NSkippedEnc);
      _log.WriteLine("  Points Filtered Out: {0}",NFilteredPoints);
      if(m_initareas!=null){ // Initial Quads
        // Area bounds are scaled to degrees at 2^32 units per turn.
        string s=""; double FTODEG=360/Math.Pow(2,32);
        for(int i=0; i<=m_initareas.GetUpperBound(0); i++) 
          s += string.Format(" [{0:F4},{1:F4}]*[{2:F4},{3:F4}]",m_initareas[i][0]*FTODEG,m_initareas[i][1]*FTODEG,m_initareas[i][2]*FTODEG,m_initareas[i][3]*FTODEG);
        _log.WriteLine("Initial areas:{0}",s);
      }

      _log.WriteLine("  Misplaced Zeroes: {0}",NZeroes);
      _log.WriteLine(WMSG(NNotWritten>0)+ "  Not Written Words: {0}", NNotWritten);
      _log.WriteLine(WMSG(NLost>0)+"  Misplaced non-headers: {0}",NLost);
      _log.WriteLine("  Too Short Records: {0}",NShort);
      _log.WriteLine("  Records with wrong Length: {0}", NWrongLen);
      _log.WriteLine(WMSG(NAlien>0)+"  Non-registered: Sources: {0}, Encoders: {1}, CBUS: {2}",NAlien,NAlienEnc, NCbus);
      _log.WriteLine("  Padding errors: {0} words, {1} blocks, {2} corrected blocks", NSpoiledPadding, NWrongPadding, NCorrectedPadding); 
      bool flag = (NJump[0]+NJump[1]+NJump[2]+NJump[3]+NJump[4])>2;
      _log.WriteLine(WMSG(flag)+"  Errors in Recoder order numbers (0:2-7:8-63:64-32K:neg): {0}:{1}:{2}:{3}:{4}",NJump[0],NJump[1],NJump[2],NJump[3],NJump[4]);
      if(flag) ConvolutionWarnings++;

      for(int i=0; i<m_NConv; i++) {
        _log.WriteLine("For Convolution {0}:",i);
        if(!SStat[i].PrintStatistics(_log,392)) ConvolutionWarnings++;
      }
      for(int i=0; i<m_NEnc; i++){
        _log.WriteLine("For Encoder {0}:",i);
        _log.WriteLine(WMSG(m_MaxNoEncoder[i]>1000)+"  Maximal interval: {0} samples",m_MaxNoEncoder[i]);
        if(m_MaxNoEncoder[i]>1000) EncoderWarnings++;
        ref SrcStat stat = ref SStat[i+m_NConv];
        if(!stat.PrintStatistics(_log,i==0?6000:50000)) EncoderWarnings++;
      }
    }
  }

  /// <summary>
  /// Fixed-capacity ring of LItem-int items in memory it does not own: Alloc reserves the tail
  /// slot, Drop gives back the latest Alloc and Pop removes the head. Alloc throws when full, which
  /// FinishRecord avoids by draining a queue as soon as it fills.
  /// </summary>
  unsafe class RQueue {
    internal int LItem;
    internal int NItems;
    internal int Count;
    int *m_Buf;
    int m_len;
    int m_first, m_last;
    
    internal unsafe RQueue(int litem, int nitems, int* buf){
      LItem=litem; NItems=nitems; m_len=nitems*litem;
      m_Buf = buf;
      m_first=m_last=Count=0;
    }

    internal unsafe int *Alloc(){
      if(Count==NItems) throw new Exception("Queue overflow, LItem="+LItem);
      int res=m_last;
      m_last = (m_last+LItem)%m_len;
      Count++;
      return m_Buf+res;
    }

    internal void Drop(){
      m_last -= LItem;
      if(m_last < 0) m_last += m_len;
      Count--;
    }

    internal unsafe int *GetFirst(){
      if(Count==0)throw new Exception("GetFirst: Queue is empty, LItem="+LItem);
      return m_Buf+m_first;
    }

    internal void Pop(){
      if(Count==0)throw new Exception("Pop: Queue is empty, LItem="+LItem);
      m_first=(m_first+LItem)%m_len; Count--;
    }

    internal unsafe int GetFirstTime(){
      if(Count==0)throw new Exception("GetFirstTime: Queue is empty, LItem="+LItem);
      // The time is the last int of each item.
      return m_Buf[m_first+LItem-1];
    }

  }

  internal struct SrcStat{
    internal bool Active;
    internal int TLast;
    internal int DMin, DMax, NMin, NMax, NNeg, NRec;

    internal void Init(){
      Active =false;
      NRec=NMin=NMax=NNeg=0;
      DMin=int.MaxValue;
      DMax=0;
    }

    /// <summary>
    /// Times arrive doubled, so the halved difference is the wrap-aware interval in ticks; a
    /// negative one is only counted, and the first call only records the time. E.g. times 100 then
    /// 492, passed as 200 and 984, give an interval of 392.
    /// </summary>
    internal void AddTime(int time, int np){
      if(Active){
        int diff=(time-TLast)>>1;
        if(diff<0) NNeg++;
        else if(np != 0) {
          diff /= np;
          if(diff< DMin) {DMin = diff;NMin=1;}
          else if(diff==DMin) NMin++;
          if(diff >DMax) {DMax=diff; NMax=1;}
          else if(diff==DMax) NMax++;
        }
      }
      TLast=time; NRec++;
      Active=true;
    }

    /// <summary>
    /// Returns true only with no negative intervals and both extremes at most wt; "No Errors" is
    /// printed only when both equal wt exactly, and a source with no records passes.
    /// </summary>
    internal bool PrintStatistics(System.IO.TextWriter tw, int wt){
      if(!Active) {
        tw.WriteLine("No records");
        return true;
      }
      if(NNeg==0 && DMin == wt && DMax==wt) tw.WriteLine("Records: {0}, No Errors",NRec);
      else {
        tw.WriteLine(BY71ExtractCompress.WMSG(NNeg>0)+"  Records: {0}, Negative interval: {1}",NRec,NNeg);
        tw.WriteLine(BY71ExtractCompress.WMSG(DMin>wt)+"  Min interval: {0} tics, NTimes: {1}", DMin, NMin);
        tw.WriteLine(BY71ExtractCompress.WMSG(DMax>wt)+"  Max interval: {0} tics, NTimes: {1}", DMax, NMax);
      }
      return NNeg<=0 && DMin<=wt && DMax <= wt;
    }
  }
}
