/*
 * Holds the configuration and check objects for one scanning instrument: a module that groups
 * stations, an overheat detector, and frequency-state classes that turn integer divider and
 * synthesizer settings into frequencies. A CBUSModule registers each station with the shared
 * ModuleManager and keeps its own table, then reports hardware presence only if every station
 * does. OverheatInfo compares up to three readings with one static limit and, on overheat, stores
 * them and can raise an OverheatException that carries it. Each frequency state is filled through
 * its setters first, then checked with TestConsistency, then read for frequencies, which are
 * MainFrequency divided by reference dividers and scaled by synthesizer multipliers.
 * ConvParameters and SyntParameters are read-only value holders fixed at construction.
 */
using System;
using melvania.lib.Interfaces;
using System.Collections;
using melvania.sc.ScanStreaming;

namespace melvania.sc.ScanLib{
    #region 11Feb
    public class CBUSModule:Module{
        public Hashtable CBUS_Stations;
        public int serialNumber;
        #region CBUSModule.Constructor
        public CBUSModule(string name):base(name){
            CBUS_Stations=new Hashtable();
		}
        #endregion
        /// <summary>
        /// Registers the station with ModuleManager.Instance before adding it to the local table
        /// keyed by StationName, so a duplicate or null name makes Hashtable.Add throw after the
        /// manager registration has already run.
        /// </summary>
        public void AddCBUS_Station(CBUSStation cb){
            ModuleManager.Instance.AddCBUS_Station(cb);
            CBUS_Stations.Add(cb.StationName,cb);
        }
        /// <summary>
        /// Starts from true, so a module with no stations reports present; because &amp;&amp;
        /// short-circuits, once one station reports false the later stations are not asked at all.
        /// </summary>
        public override bool CheckHardwarePresense(){
            bool state=true;
            IEnumerator ides=CBUS_Stations.Values.GetEnumerator();
            while(ides.MoveNext()){
                state=state && ((CBUSStation) ides.Current).CheckHardwarePresence();
            }
            return state;
        }
    }
    #endregion
    #region C:OverheatClass
  	public class OverheatInfo{
        /// <summary>
        /// Static, public and writable, so one limit is shared by every OverheatInfo and by the
        /// message built in OverheatException.
        /// </summary>
        public static double CriticalTemperature=70.0;
        public double[] Temperature;
        /// <summary>
        /// All three slots start at -300, the same value SaveTemperature writes into slots with no
        /// reading.
        /// </summary>
        public OverheatInfo(){
            Temperature=new double[3];
            for(int i=0;i<Temperature.Length;i++){ // Initial temeperatures
                Temperature[i]=-300;
            }
        }
        /// <summary>
        /// Looks at no more than the first three readings and returns true as soon as one reaches
        /// the limit; equality counts, so with the default 70.0 a reading array {65, 70.0} is an
        /// overheat, while an empty array never is.
        /// </summary>
        public bool Check(double[] trm){
            int n=trm.Length;
            if(n>3){  n=3;                }
            for(int i=0;i<n;i++){ // Check temeperatures
                if(trm[i]>=CriticalTemperature) {   return true;                }
            }
            return false;
        }
        /// <summary>
        /// Notify runs only when Check finds an overheat, and the result is true only when both
        /// agree; the base Notify always agrees, so a derived class can veto by returning false.
        /// </summary>
        public bool CheckAndNotify(double[] trm){
            if(Check(trm)){
                if(Notify(trm))     return true;
            }
            return false;
        }
        /// <summary>
        /// Copies exactly three slots: readings past the third are dropped and missing ones become
        /// -300, so {50} is stored as {50, -300, -300}.
        /// </summary>
        protected  void SaveTemperature(double[] trm){
            int n=trm.Length;            
            for(int i=0;i<Temperature.Length;i++){ // Save new temeperatures
                Temperature[i]=(i<n)?trm[i]:-300;
            }
        }
        /// <summary>
        /// The base version only records the readings; overrides that return false make
        /// CheckAndNotify report no overheat.
        /// </summary>
        public virtual bool Notify(double[] trm){
            SaveTemperature(trm);
            return true;
        }
        /// <summary>
        /// Never returns normally in the base class; the thrown exception keeps a reference to this
        /// instance, not a copy of its readings.
        /// </summary>
        public virtual void Signal(){
            throw new OverheatException(this);
        }
        /// <summary>
        /// Reads all three slots directly, which holds because the constructor fixes the array
        /// length at three and SaveTemperature never replaces the array.
        /// </summary>
        public string TempString(){
            return String.Format("T0={0:f1}, T1={1:f1}, T2={2:f1}",Temperature[0],Temperature[1],Temperature[2]);
        }
    }

    /// <summary>
    /// The message is built once at construction from the current readings and limit, so later
    /// changes to either do not alter it; Overheat still points at the live object.
    /// </summary>
    public class OverheatException:System.ApplicationException{
        public OverheatInfo Overheat;
        public OverheatException(OverheatInfo ov):base(
            String.Format("Overheat {0}, Critical={1:f1}",ov.TempString(),OverheatInfo.CriticalTemperature)){
            Overheat=ov;
        }
    }
    #endregion
    /// <summary>
    /// Values are fixed at construction and only exposed through getters, so one instance can be
    /// shared between frequency states without being changed.
    /// </summary>
    public class ConvParameters:IConvParameters{
        public ConvParameters(int _id,int _wl,int _nper,int _adc0,int _adc1){
            m_id=_id;
            m_wlength=_wl;
            m_nperiods=_nper;
            m_adc0=_adc0;
            m_adc1=_adc1;
        }
        private int m_id;
        private int m_adc0;
        private int m_adc1;
        private int m_wlength;
        private int m_nperiods;
        public int ID{
            get{
                return m_id;
            }
        }
        public int ADC0{
            get{
                return m_adc0;
            }
        }
        public int ADC1{
            get{
                return m_adc1;
            }
        }
        public int NPeriods{
            get{
                return m_nperiods;
            }
        }
        public int WindowLength{
            get{
                return m_wlength;
            }
        }
    }
    #region SeMF
    /// <summary>
    /// Plain holder of an ID and four integers; nothing in this file reads these values.
    /// </summary>
    public class SyntParameters{
        int m_id;
        int m_M;
        int m_R;
        int m_K;
        int m_Osc;
        public SyntParameters(int id,int m,int r,int k,int osc){
            m_id=id;
            m_K=k;
            m_M=m;
            m_R=r;
            m_Osc=osc;
        }
        public int ID{
            get {
                return m_id;
            }
        }
        public int M{
            get{
                return m_M;
            }
        }
        public int R{
            get{
                return m_R;
            }
        }
        public int K{
            get{
                return m_K;
            }
        }
        public int Osc{
            get{
                return m_Osc;
            }
        }
    }
    #region SeMF Frequency States
    /// <summary>
    /// One low-frequency channel divided by RDB and one synthesized high-frequency channel from
    /// RDA, MS, MH and MR, each with its own optional convolution settings.
    /// </summary>
    public class FreqStateLH:IFStateLH, IFreqStateSetterH{
        private int m_MH;
        private int m_MS;
        private int m_MR;
        private int m_RDA;
        private int m_RDB;
        private bool m_LActive;
        private bool m_HActive;
        private bool m_LGenEnabled=true;
        private bool m_HGenEnabled=true;
        private ConvParameters m_LConv;
        private ConvParameters m_HConv;
        private double m_MainFrequency;
        public FreqStateLH(double _fCr){
            m_MainFrequency=_fCr;
        }
        public double MainFrequency{
            get { return m_MainFrequency; }
        }
        /// <summary>
        /// Prefers the low channel's window length and falls back to the high one; with neither set
        /// it throws instead of returning a default.
        /// </summary>
        public int WindowLength{
            get { if(m_LConv!=null) return m_LConv.WindowLength;
                  if(m_HConv!=null) return m_HConv.WindowLength;
                  throw new ApplicationException("No convolution object in FreqStateLH in SeMF"); 
            }
        }
        /// <summary>
        /// An MS of zero switches the high channel off, but the three values are still stored in
        /// both cases.
        /// </summary>
        public void SetSynthParams(int _MS,int _MH,int _MR){
            if(_MS==0){
                m_HActive=false;
            }
            else{
                m_HActive=true;
            }
            m_MH=_MH;
            m_MS=_MS;
            m_MR=_MR;
        }
        public void SetSynthDivider(int _RDA){
            m_RDA=_RDA;
        }
        public void SetLowFreqParams(int _RDB, bool _active){
            m_RDB=_RDB;
            m_LActive=_active;            
        }
        /// <summary>
        /// The single ADC number is used for both ADC0 and ADC1 of the stored convolution.
        /// </summary>
        public void SetLFConvParams(int _ID,int _WindowLength,int _NPeriods,int _ADC){
            m_LConv=new ConvParameters(_ID,_WindowLength,_NPeriods,_ADC,_ADC);
        }
        public void SetHFConvParams(int _ID,int _WindowLength,int _NPeriods,int _ADC0,int _ADC1){
            m_HConv=new ConvParameters(_ID,_WindowLength,_NPeriods,_ADC0,_ADC1);
        }
        public int FSyntS{
            get{
                return m_MS;
            }
        }
        public int FSyntH{
            get{
                return m_MH;
            }
        }
        public int FSyntR{
            get{
                return m_MR;
            }
        }
        public int RefDividerA{
            get{
                return m_RDA;
            }
        }
        public int RefDividerB{
            get{
                return m_RDB;
            }
        }
        public bool LFActive{
            get{
                return m_LActive;
            }
        }
        public bool HFActive{
            get{
                return m_HActive;
            }
        }
        /// <summary>
        /// Generation flags start true and are separate from the active flags, so a channel can be
        /// active with its generator turned off.
        /// </summary>
        public bool HFGenerationEnabled{
            get {
                return m_HGenEnabled;
            }
            set {
                m_HGenEnabled=value;
            }
        }
        public bool LFGenerationEnabled{
            get {
                return m_LGenEnabled;
            }
            set {
                m_LGenEnabled=value;
            }
        }
        public IConvParameters HConv{
            get { return m_HConv; }
        }
        public IConvParameters LConv{
            get { return m_LConv; }
        }

        
        /// <summary>
        /// For the low channel, RDB times NPeriods must equal the window, e.g. RDB=4 and NPeriods=8
        /// need a window of 32. For the high channel MH must be below MS, MR non-zero, and
        /// (MS-MH)*window must equal NPeriods*RDA*MR; with MS=10, MH=6, RDA=2, MR=1 and window 32,
        /// 4*32=128 so NPeriods must be 64. When both run, the windows must match.
        /// </summary>
        public bool TestConsistencyStrict(){
            if(m_LActive){
                if(m_LConv==null || m_RDB*m_LConv.NPeriods!=m_LConv.WindowLength) return false;
            }
            if(m_HActive){
                if(m_HConv==null) return false;
                if(m_MH>=m_MS || m_MR==0) return false;
                if((m_MS-m_MH)*m_HConv.WindowLength!=m_HConv.NPeriods*m_RDA*m_MR) return false;
                if(m_LActive && m_HConv.WindowLength!=m_LConv.WindowLength) return false;
            }
            return true;
        }
        /// <summary>
        /// Checks only when both channels run; (RDB*MS) is taken modulo RDA*MR, e.g. RDB=4, MS=10,
        /// RDA=2, MR=1 gives 40 % 2 = 0 and passes.
        /// </summary>
        public bool TestConsistencyForScan(){
            if(m_LActive && m_HActive && (m_RDB*m_MS % (m_RDA*m_MR)!=0)) return false;
            return true;
        }
        /// <summary>
        /// Each test compares frequencies after cross-multiplying, so equal ratios are found
        /// without floating-point division; the second test is DF equal to LF. Returns null, not an
        /// empty string, when nothing is found.
        /// </summary>
        public string TestConsistencyWarnings(){
            string warnings="";
            if(m_LActive){
                if(m_RDB==m_RDA) warnings+="Warning: LF==Synth generation freq\r\n";
                if(m_HActive && m_RDA*m_MR==(m_MS-m_MH)*m_RDB) warnings+="Warning: Intermediate for HF0==LF\r\n";
                if(m_HActive && (m_MS-m_MH)==m_MR) warnings+="Warning: Intermediate for HF0==Synth generation freq\r\n";
            }
            if(warnings=="") return null;
            return warnings;
        }
        /// <summary>
        /// The strict checks always run; the divisibility check for scanning runs only when
        /// CheckDiv is true.
        /// </summary>
        public bool TestConsistency(bool CheckDiv){
            if(!TestConsistencyStrict()) return false;
            if(CheckDiv){
                if(!TestConsistencyForScan()) return false;
            }
            return true;
        }
        /// <summary>
        /// FHigh is computed whether or not the high channel is active. With MainFrequency 100,
        /// RDB=4, RDA=2, MS=10 and MR=1, FLow is 25 and FHigh is 100/2*10/1 = 500.
        /// </summary>
        public void GetFrequencies(out double FLow, out double FHigh){
            if(m_LActive){
                FLow=m_MainFrequency/m_RDB;
            }
            else{
                FLow=0;
            }
            FHigh=m_MainFrequency/m_RDA*m_MS/m_MR;
        }
        public double GetHFreq(){
            return m_MainFrequency/m_RDA*m_MS/m_MR; 
        }
        public double GetLFreq(){
            if(m_LActive){
                return m_MainFrequency/m_RDB; 
            }
            else return 0;
        }
        /// <summary>
        /// The frequency step set by MS-MH rather than by MS alone; with MainFrequency 100, RDA=2,
        /// MS=10, MH=6, MR=1 it is 200.
        /// </summary>
        public double GetDF(){
            return m_MainFrequency/m_RDA*(m_MS-m_MH)/m_MR; 
        }
        /// <summary>
        /// Picks the nearest MS for the step MainFrequency/(RDA*MR) and moves MH with it so MS-MH,
        /// and so GetDF, stays the same. With step 50 and f=520, MS=round(10.4)=10; if MS had been
        /// 12 and MH 8, MH becomes 6. Math.Round rounds halves to the even integer, so 10.5 steps
        /// also give 10.
        /// </summary>
        public void SetHFreq(double f){
            int deltaMs=m_MS-m_MH;
            m_MS=(int)Math.Round(f/(m_MainFrequency/(m_RDA*m_MR)));
            m_MH=m_MS-deltaMs;
        }
        public override string ToString(){
            return String.Format("Frequency State {4}: LF {0} {1} HF {2} {3}",GetLFreq(),LFActive,GetHFreq(),HFActive,GetType());                
        }
    }

    /// <summary>
    /// Like FreqStateLH but with two synthesized channels, 0 and 1; only channel 0 has the extra
    /// divider K, which divides its frequency and enters its consistency checks.
    /// </summary>
    public class FreqStateLHH:IFStateLHH, IFreqStateSetterHH{
        private int m_MH0;
        private int m_MS0;
        private int m_MR0;
        private int m_MK0;
        private int m_MH1;
        private int m_MS1;
        private int m_MR1;
        private int m_RDA;
        private int m_RDB;
        private bool m_LActive;
        /// <summary>
        /// These two flags are public fields, so they can be changed without going through
        /// SetSynthParams.
        /// </summary>
        public bool m_HActive0;
        public bool m_HActive1;
        private bool m_LGenEnabled=true;
        private bool m_HGenEnabled=true;
        private ConvParameters m_LConv;
        private ConvParameters m_HConv0;
        private ConvParameters m_HConv1;
        private double m_MainFrequency;
        public double MainFrequency{ get { return m_MainFrequency; } }
        /// <summary>
        /// Order of preference is the low channel, then channel 0, then channel 1;
        /// TestConsistencyStrict uses this value as the shared window every active channel must
        /// match.
        /// </summary>
        public int WindowLength{
            get { if(m_LConv!=null) return m_LConv.WindowLength;
                  if(m_HConv0!=null) return m_HConv0.WindowLength;
                  if(m_HConv1!=null) return m_HConv1.WindowLength;
                  throw new ApplicationException("No convolution object in FreqStateLH in SeMF");
            }
        }
        public FreqStateLHH(double _fcr){
            m_MainFrequency=_fcr;
        }
        /// <summary>
        /// Targets channel 0 and passes the current K back in, so K is left as it was.
        /// </summary>
        public void SetSynthParams(int _MS,int _MH,int _MR){
            SetSynthParams(0,_MS,_MH,_MR,m_MK0);
        }
        /// <summary>
        /// Any fn other than 0 selects channel 1. An MS of zero only clears the active flag and
        /// keeps the earlier values, unlike FreqStateLH; _MK is stored only for channel 0 and
        /// ignored for channel 1.
        /// </summary>
        public void SetSynthParams(int fn,int _MS,int _MH,int _MR, int _MK){
            if(fn==0){
                if(_MS==0){
                    m_HActive0=false;
                }
                else{
                    m_MH0=_MH;
                    m_MS0=_MS;
                    m_MR0=_MR;
                    m_MK0=_MK;
                    m_HActive0=true;
                }
            }
            else{
                if(_MS==0){
                    m_HActive1=false;
                }
                else{
                    m_MH1=_MH;
                    m_MS1=_MS;
                    m_MR1=_MR;
                    m_HActive1=true;
                }
            }
        }
        public void SetSynthDivider(int _RDA){
            m_RDA=_RDA;
        }
        public void SetLowFreqParams(int _RDB, bool _active){
            m_RDB=_RDB;
            m_LActive=_active;            
        }
        public void SetLFConvParams(int _ID,int _WindowLength,int _NPeriods,int _ADC){
            m_LConv=new ConvParameters(_ID,_WindowLength,_NPeriods, _ADC,_ADC);
        }
        /// <summary>
        /// The five-argument form always writes channel 0; SetHF1ConvParams is the matching form
        /// for channel 1.
        /// </summary>
        public void SetHFConvParams(int _ID,int _WindowLength,int _NPeriods,int _ADC0,int _ADC1){
            SetHFConvParams(0,_ID,_WindowLength,_NPeriods,_ADC0,_ADC1);
        }
        public void SetHF1ConvParams(int _ID,int _WindowLength,int _NPeriods,int _ADC0,int _ADC1){
            SetHFConvParams(1,_ID,_WindowLength,_NPeriods,_ADC0,_ADC1);
        }
        public void SetHFConvParams(int nf, int _ID,int _WindowLength,int _NPeriods,int _ADC0,int _ADC1){
            ConvParameters conv=new ConvParameters(_ID,_WindowLength,_NPeriods,_ADC0,_ADC1);
            if(nf==0){
                m_HConv0=conv;
            }
            else{
                m_HConv1=conv;
            }
        }
        /// <summary>
        /// These three getters report channel 0 when it is active, otherwise channel 1, and 0 when
        /// neither is.
        /// </summary>
        public int FSyntR{
            get{
                if(HFActive) return GetFSyntR(0);
                if(HF1Active) return GetFSyntR(1);
                return 0;
            }
        }
        public int FSyntS{
            get{
                if(HFActive) return GetFSyntS(0);
                if(HF1Active) return GetFSyntS(1);
                return 0;
            }
        }
        public int FSyntH{
            get{
                if(HFActive) return GetFSyntH(0);
                if(HF1Active) return GetFSyntH(1);
                return 0;
            }
        }
        public int GetFSyntS(int nf){ return((nf==0)?m_MS0:m_MS1);}
        public int GetFSyntH(int nf){ return((nf==0)?m_MH0:m_MH1);}
        public int GetFSyntR(int nf){ return((nf==0)?m_MR0:m_MR1);}
        /// <summary>
        /// Only checked as valid in TestConsistencyStrict; setting it here performs no check.
        /// </summary>
        public int FSyntK0{
            get {return m_MK0;}
            set { m_MK0=value;}
        }


        public int RefDividerA{
            get{
                return m_RDA;
            }
        }
        public int RefDividerB{
            get{
                return m_RDB;
            }
        }


        public bool LFActive{
            get{
                return GetLFActive();
            }
        }
        public IConvParameters LConv{
            get { return GetLConv(); }
        }
        public bool GetLFActive(){
            return m_LActive;
        }


        public bool HFActive{
            get{
                return GetHFActive(0);
            }
        }

 
        public bool HF1Active{
            get{
                return GetHFActive(1);
            }
        }

        public bool GetHFActive(int nf){
            return ((nf==0)?m_HActive0:m_HActive1);
        }

        public bool HFGenerationEnabled{
            get {
                return m_HGenEnabled;
            }
            set {
                m_HGenEnabled=value;
            }
        }
        public bool LFGenerationEnabled{
            get {
                return m_LGenEnabled;
            }
            set {
                m_LGenEnabled=value;
            }
        }
        
        public IConvParameters HConv{
            get { return GetHConv(0); }
        }
        public IConvParameters HConv1{
            get { return GetHConv(1); }
        }
        public IConvParameters GetHConv(int nf){
            return ((nf==0)?m_HConv0:m_HConv1);
        }
        public IConvParameters GetLConv(){
            return m_LConv;
        }


        /// <summary>
        /// Channel 0 additionally needs K to be 1, 2, 4 or 8, and its equation includes K, e.g.
        /// MS0-MH0=8, window 32, RDA=2, MR0=1, K=2 needs NPeriods 64. Channel 1 uses the same
        /// equation without K. Every active channel must match wl, and wl throws first when no
        /// convolution is set.
        /// </summary>
        public bool TestConsistencyStrict(){
            int wl=this.WindowLength;
            if(m_LActive){
                if(m_LConv==null || m_RDB*m_LConv.NPeriods!=m_LConv.WindowLength) return false;
                // Here the window length is compared with the window length taken from the first
                // convolution that is present, which is the low channel's own window length when
                // one is set.
                if(m_LConv.WindowLength!=wl) return false;
            }
            if(m_HActive0){
                if(m_HConv0==null) return false;
                if(m_MH0>=m_MS0 || m_MR0==0) return false;
                if(m_MK0!=1 && m_MK0!=2 && m_MK0!=4 && m_MK0!=8) return false;
                if((m_MS0-m_MH0)*m_HConv0.WindowLength!=m_HConv0.NPeriods*m_RDA*m_MR0*m_MK0) return false;
                if(m_HConv0.WindowLength!=wl) return false;
            }
            if(m_HActive1){
                if(m_HConv1==null) return false;
                if(m_MH1>=m_MS1 || m_MR1==0) return false;
                if((m_MS1-m_MH1)*m_HConv1.WindowLength!=m_HConv1.NPeriods*m_RDA*m_MR1) return false;
                if(m_HConv1.WindowLength!=wl) return false;
            }
            return true;
        }
        /// <summary>
        /// Only tested when the low channel runs, separately for each active high channel, with K
        /// included in channel 0's modulus.
        /// </summary>
        public bool TestConsistencyForScan(){
            if(m_LActive){
                if(m_HActive0 && (m_RDB*m_MS0 % (m_RDA*m_MR0*m_MK0)!=0)) return false;
                if(m_HActive1 && (m_RDB*m_MS1 % (m_RDA*m_MR1)!=0)) return false;
            }
            return true;
        }
        /// <summary>
        /// Each slot holds a frequency as a fraction of MainFrequency; inactive channels stay 0 and
        /// are skipped. Every pair i&lt;j, six in all, is compared with a tolerance of 0.0001, so
        /// RDA=4 and RDB=4 give 0.25 twice and report the synthesizer and low frequency as equal.
        /// </summary>
        public string TestConsistencyWarnings(){
            // The synthesizer slot is filled even when no channel is active, so it takes part in
            // every comparison.
            double[] f=new double[4];
            f[0]=1.0/m_RDA;
            if(m_LActive){
                f[1]=1.0/m_RDB;
            }
            if(m_HActive0){
                f[2]=((double) (m_MS0-m_MH0))/((double) (m_MR0*m_MK0));
            }
            if(m_HActive1){
                f[3]=((double) (m_MS1-m_MH1))/((double) (m_MR1));
            }
            string warnings="";
            string[] names={"Synth generator","Low Freq","Intermediate 0","Intermediate 1"};
            for(int i=0;i<f.Length-1;i++){
                for(int j=i+1;j<f.Length;j++){
                    if(f[i]!=0 && f[j]!=0 && Math.Abs(f[j]-f[i])<0.0001) {
                        warnings+="Warning: Equal frequencies "+names[i]+" and "+names[j]+"\r\n";
                    }
                }
            }
            if(warnings=="") warnings=null;
            return warnings;
        }
        public bool TestConsistency(bool CheckDiv){
            if(!TestConsistencyStrict()) return false;
            if(CheckDiv){
                if(!TestConsistencyForScan()) return false;
            }
            return true;
        }
        /// <summary>
        /// Computes all three frequencies and keeps only channel 1's, discarding the other two.
        /// </summary>
        public void GetHFreq1(out double FHigh1){
            double f1,f2;            
            GetFrequencies(out f1,out f2,out FHigh1);
        }
        public void GetFrequencies(out double FLow, out double FHigh0){
            double FHigh1;
            GetFrequencies(out FLow,out FHigh0,out FHigh1);
        }
        /// <summary>
        /// Unlike FreqStateLH, an inactive high channel gives 0 rather than a computed value.
        /// </summary>
        public void GetFrequencies(out double FLow, out double FHigh0,out double FHigh1){
            if(m_LActive){
                FLow=m_MainFrequency/m_RDB;
            }
            else{
                FLow=0;
            }
            if(m_HActive0){
                FHigh0=m_MainFrequency/m_RDA*m_MS0/m_MR0/m_MK0;
            }
            else{
                FHigh0=0;
            }
            if(m_HActive1){
                FHigh1=m_MainFrequency/m_RDA*m_MS1/m_MR1;
            }
            else{
                FHigh1=0;
            }
        }
        public double GetHFreq(){
            return HFreq;
        }
        /// <summary>
        /// Channel 0 wins when active; channel 1 is used only when channel 0 is off.
        /// </summary>
        public double HFreq{
            get {
                if(m_HActive0) return GetHFreq(0);
                else if(m_HActive1) return GetHFreq(1);
                return 0;
            }
        }
        public double DF{
            get {
                if(m_HActive0) return GetDF(0);
                else if(m_HActive1) return GetDF(1);
                return 0;
            }
        }
        public double LF{
            get{
                if(m_LActive){
                    return m_MainFrequency/m_RDB; 
                }
                else return 0;
            }
        }
        public double GetHFreq1(){
            return GetHFreq(1);
        }
        /// <summary>
        /// Inactive channels give 0, so a 0 result cannot tell an inactive channel from one set to
        /// zero.
        /// </summary>
        public double GetHFreq(int nf){
            if(nf==0){
                if(m_HActive0){
                    return m_MainFrequency/m_RDA*m_MS0/m_MR0/m_MK0;
                }
            }
            else if(m_HActive1){
                return m_MainFrequency/m_RDA*m_MS1/m_MR1;
            }
            return 0;
        }
        public double GetLFreq(){
            if(m_LActive){
                return m_MainFrequency/m_RDB;
            }
            return 0;
        }
        public double GetDF(){
            return GetDF(0);
        }
        public double GetDF1(){
            return GetDF(1);
        }
        /// <summary>
        /// No active check is made here, so it returns a value from the stored settings even for a
        /// channel that is switched off.
        /// </summary>
        public double GetDF(int nf){
            double returnVal=0;
            if(nf==0){
                returnVal=m_MainFrequency/m_RDA*(m_MS0-m_MH0)/m_MR0/m_MK0;
            }
            else{
                returnVal=m_MainFrequency/m_RDA*(m_MS1-m_MH1)/m_MR1;
            }
            return returnVal;
        }
        public void SetHFreq(double f){
            SetHFreq(f,0);
        }
        public void SetHFreq1(double f){
            SetHFreq(f,1);
        }
        /// <summary>
        /// Same rounding as in FreqStateLH, with channel 0's step also divided by K; with
        /// MainFrequency 100, RDA=2, MR0=1, K=2 the step is 25, so f=520 gives MS0=round(20.8)=21
        /// while MS0-MH0 is kept.
        /// </summary>
        public void SetHFreq(double f,int nf){
            int deltaMs;
            if(nf==0){
                deltaMs=m_MS0-m_MH0;
                m_MS0=(int)Math.Round(f/(m_MainFrequency/(m_RDA*m_MR0*m_MK0)));
                m_MH0=m_MS0-deltaMs;
            }
            else{
                deltaMs=m_MS1-m_MH1;
                m_MS1=(int)Math.Round(f/(m_MainFrequency/(m_RDA*m_MR1)));
                m_MH1=m_MS1-deltaMs;
            }
        }
        public override string ToString(){
            return String.Format("Frequency State {0}: LF {1} {2} HF0 {3} {4} HF1 {5} {6} DF {7} DF1 {8} ",GetType(),GetLFreq(),LFActive,GetHFreq(),HFActive,GetHFreq1(),HF1Active,GetDF(),GetDF1());                
        }
    }


    /// <summary>
    /// Two low-frequency channels, A and B, each divided straight from MainFrequency by its own
    /// divider, with no synthesizer.
    /// </summary>
    public class FreqStateLL:IFStateLL, IFreqStateSetterLL{
        private int m_RDA;
        private int m_RDB;
        private bool m_LA_Active;
        private bool m_LB_Active;
        private bool m_GeneratorA_Active;
        private bool m_GeneratorB_Active;
        private ConvParameters m_LAConv;
        private ConvParameters m_LBConv;
        private double m_MainFrequency;
        public FreqStateLL(double _fCr){
            m_MainFrequency=_fCr;
        }
        public double MainFrequency{
            get { return m_MainFrequency; }
        }
        /// <summary>
        /// Falls back from channel A to channel B and throws when neither has convolution settings.
        /// </summary>
        public int WindowLength{
            get { if(m_LAConv!=null) return m_LAConv.WindowLength;
                  if(m_LBConv!=null) return m_LBConv.WindowLength;
                  throw new ApplicationException("No convolution object in FreqStateLL in SeMF");
            }
        }
        /// <summary>
        /// Sets both the channel's active flag and its generator flag from one value; the generator
        /// flag can later be changed alone through GeneratorA_Active.
        /// </summary>
        public void SetLowFreqAParams(int RDA, bool active){
            m_RDA=RDA;
            m_LA_Active=active;
            m_GeneratorA_Active=active;
        }
        public void SetLowFreqBParams(int RDB, bool active){
            m_RDB=RDB;
            m_LB_Active=active;
            m_GeneratorB_Active=active;
        }
        public void SetLFAConvParams(int _ID,int _WindowLength,int _NPeriods,int _ADC){
            m_LAConv=new ConvParameters(_ID,_WindowLength,_NPeriods,_ADC,_ADC);
        }
        public void SetLFBConvParams(int _ID,int _WindowLength,int _NPeriods,int _ADC){
            m_LBConv=new ConvParameters(_ID,_WindowLength,_NPeriods,_ADC,_ADC);
        }
        public int RefDividerA{
            get {
                return m_RDA;
            }
        }
        public int RefDividerB{
            get {
                return m_RDB;
            }
        }
        public bool LFA_Active{
            get{
                return m_LA_Active;
            }
        }
        public bool LFB_Active{
            get{
                return m_LB_Active;
            }
        }

        public bool GeneratorA_Active{
            get{
                return m_GeneratorA_Active;
            }
            set {
                m_GeneratorA_Active=value;
            }
        }
        public bool GeneratorB_Active{
            get{
                return m_GeneratorB_Active;
            }
            set {
                m_GeneratorB_Active=value;
            }
        }
        public IConvParameters LAConv{
            get { return m_LAConv; }
        }
        public IConvParameters LBConv{
            get { return m_LBConv; }
        }
        /// <summary>
        /// Each active channel must satisfy divider times NPeriods equals window, e.g. RDA=5 and
        /// NPeriods=6 need a window of 30; the two windows are not compared with each other.
        /// </summary>
        public bool TestConsistencyStrict(){
            if(m_LA_Active){
                if(m_LAConv==null || m_RDA*m_LAConv.NPeriods!=m_LAConv.WindowLength) return false;
            }
            if(m_LB_Active){
                if(m_LBConv==null || m_RDB*m_LBConv.NPeriods!=m_LBConv.WindowLength) return false;
            }
            return true;
        }
        /// <summary>
        /// The larger divider must be a multiple of the smaller: 4 and 12 pass since 12 % 4 is 0,
        /// while 8 and 12 fail since 12 % 8 is 4.
        /// </summary>
        public bool TestConsistencyForScan(){
            if(m_LA_Active && m_LB_Active){
                int min_rd=Math.Min(m_RDA,m_RDB);
                int max_rd=Math.Max(m_RDA,m_RDB);
                if(max_rd % min_rd!=0) return false;
            }
            return true;
        }
        /// <summary>
        /// This state has no warning rules, so the result is always null.
        /// </summary>
        public string TestConsistencyWarnings(){
            return null;
        }
        public bool TestConsistency(bool CheckDiv){
            if(!TestConsistencyStrict()) return false;
            if(CheckDiv){
                if(!TestConsistencyForScan()) return false;
            }
            return true;
        }
        public void GetFrequencies(out double FLowA, out double FLowB){
            if(m_LA_Active){
                FLowA=m_MainFrequency/m_RDA;
            }
            else{
                FLowA=0;
            }
            if(m_LB_Active){
                FLowB=m_MainFrequency/m_RDB;
            }
            else{
                FLowB=0;
            }
        }
        public double GetLA_Freq(){
            if(m_LA_Active){
                return m_MainFrequency/m_RDA;
            }
            return 0;
        }
        public double GetLB_Freq(){
            if(m_LB_Active){
                return m_MainFrequency/m_RDB;
            }
            return 0;
        }
        public override string ToString(){
            return String.Format("Frequency State {4}: LFA {0} {1} LFB {2} {3}",GetLA_Freq(),LFA_Active,GetLB_Freq(),LFB_Active,GetType());                
        }
    }
    #endregion
    /// <summary>
    /// Same synthesizer and low-channel settings as FreqStateLH, but convolutions are kept in four
    /// slots chosen by ID, and a filled slot 2 changes how GetHFreqEx combines frequencies.
    /// </summary>
    public class FreqStateLH_Ex:IFStateLH_Ex, IFreqStateSetterH_Ex{
        private int m_MH;
        private int m_MS;
        private int m_MR;
        private int m_RDA;
        private int m_RDB;
        private bool m_LActive;
        private bool m_HActive;
        private bool m_LGenEnabled=true;
        private bool m_HGenEnabled=true;
        private ConvParameters[] m_Conv;
        private double m_MainFrequency;
        public FreqStateLH_Ex(double _fCr){
            m_MainFrequency=_fCr;
            m_Conv=new ConvParameters[4];
        }
        public double MainFrequency{
            get { return m_MainFrequency; }
        }
        /// <summary>
        /// Returns the window of the lowest-numbered filled slot and throws if all four are empty.
        /// </summary>
        public int WindowLength{
            get { 
                foreach(ConvParameters conv in m_Conv){
                    if(conv!=null) return conv.WindowLength;
                }
                throw new ApplicationException("No convolution object in FreqStateLH_Ex in SeMF");
            }
        }
        public void SetSynthParams(int _MS,int _MH,int _MR){
            if(_MS==0){
                m_HActive=false;
            }
            else{
                m_HActive=true;
            }
            m_MH=_MH;
            m_MS=_MS;
            m_MR=_MR;
        }
        public void SetSynthDivider(int _RDA){
            m_RDA=_RDA;
        }
        public void SetLowFreqParams(int _RDB, bool _active){
            m_RDB=_RDB;
            m_LActive=_active;            
        }
        /// <summary>
        /// The ID is both the stored ID and the array index, so only 0 to 3 are accepted; any other
        /// value throws IndexOutOfRangeException, and a repeated ID replaces the earlier slot.
        /// </summary>
        public void SetConvParams(int _ID,int _WindowLength,int _NPeriods,int _ADC0,int _ADC1){
            m_Conv[_ID]=new ConvParameters(_ID,_WindowLength,_NPeriods,_ADC0,_ADC1);
        }
        public int FSyntS{
            get{
                return m_MS;
            }
        }
        public int FSyntH{
            get{
                return m_MH;
            }
        }
        public int FSyntR{
            get{
                return m_MR;
            }
        }
        public int RefDividerA{
            get{
                return m_RDA;
            }
        }
        public int RefDividerB{
            get{
                return m_RDB;
            }
        }
        public bool LFActive{
            get{
                return m_LActive;
            }
        }
        public bool HFActive{
            get{
                return m_HActive;
            }
        }
        public bool HFGenerationEnabled{
            get {
                return m_HGenEnabled;
            }
            set {
                m_HGenEnabled=value;
            }
        }
        public bool LFGenerationEnabled{
            get {
                return m_LGenEnabled;
            }
            set {
                m_LGenEnabled=value;
            }
        }
        /// <summary>
        /// Returns null for an empty slot and throws for an ID outside 0 to 3.
        /// </summary>
        public IConvParameters GetConv(int id){
            return m_Conv[id];
        }
        
        /// <summary>
        /// Takes the first filled slot's window as reference and fails on any other filled slot
        /// with a different window; the synthesizer and divider values are not checked, and all
        /// slots empty passes.
        /// </summary>
        public bool TestConsistencyStrict(){
            int wl=0;
            foreach(ConvParameters conv in m_Conv){
                if(conv!=null){
                    if(wl==0) wl=conv.WindowLength; else if(wl!=conv.WindowLength) return false;
                }
            }
            return true;
        }
        /// <summary>
        /// No divisibility rule applies to this state, so scanning checks always pass.
        /// </summary>
        public bool TestConsistencyForScan(){
            return true;
        }
        /// <summary>
        /// Compares every filled slot with every other, so two slots with the same NPeriods produce
        /// two warnings, one in each order. The synthesizer warning fires when NPeriods*RDA equals
        /// the window.
        /// </summary>
        public string TestConsistencyWarnings(){
            string warnings="";
            if(m_LActive){
                if(m_RDB==m_RDA) warnings+="Warning: LF==Synth generation freq\r\n";
            }
            foreach(ConvParameters c1 in m_Conv){
                if(c1!=null){
                    if((c1.NPeriods*m_RDA==c1.WindowLength)) warnings+="Warning: Intermediate for Conv["+c1.ID+"]==Synth generation freq\r\n";
                    foreach(ConvParameters c2 in m_Conv){
                        if(!Object.ReferenceEquals(c1,c2) && c2!=null && c1.NPeriods==c2.NPeriods){
                            warnings+="Warning: Intermediates for Conv["+c1.ID+"] and Conv["+c2.ID+"] are equal\r\n";
                        }
                    }
                }
            }
            if(warnings=="") warnings=null;
            return warnings;
        }
        public bool TestConsistency(bool CheckDiv){
            if(!TestConsistencyStrict()) return false;
            if(CheckDiv){
                if(!TestConsistencyForScan()) return false;
            }
            return true;
        }
        public void GetFrequencies(out double FLow, out double FHigh){
            if(m_LActive){
                FLow=m_MainFrequency/m_RDB;
            }
            else{
                FLow=0;
            }
            FHigh=m_MainFrequency/m_RDA*m_MS/m_MR;
        }
        /// <summary>
        /// With HF 500 and LF 25, the result is 525 while slot 2 is empty and 475 once it is
        /// filled.
        /// </summary>
        public double GetHFreqEx(){
            if(m_Conv[2]==null) return GetHFreq()+GetLFreq(); else return GetHFreq()-GetLFreq();
        }
        public double GetHFreq(){
            return m_MainFrequency/m_RDA*m_MS/m_MR; 
        }
        public double GetLFreq(){
            if(m_LActive){
                return m_MainFrequency/m_RDB; 
            }
            else return 0;
        }
        public double GetDF(){
            return m_MainFrequency/m_RDA*(m_MS-m_MH)/m_MR; 
        }
        /// <summary>
        /// Same nearest-step rounding as FreqStateLH.SetHFreq, keeping MS-MH unchanged.
        /// </summary>
        public void SetHFreq(double f){
            int deltaMs=m_MS-m_MH;
            m_MS=(int)Math.Round(f/(m_MainFrequency/(m_RDA*m_MR)));
            m_MH=m_MS-deltaMs;
        }
        public override string ToString(){
            return String.Format("Frequency State {4}: LF {0} {1} HF {2} {3}",GetLFreq(),LFActive,GetHFreq(),HFActive,GetType());                
        }
    }
    #endregion
}
