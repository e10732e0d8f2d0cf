/*
 * Turns one configuration entry of a RelPrvContent into per-pass scanner settings. The MFConfig
 * constructor finds the configuration whose key matches and splits its semicolon-separated
 * operation mode list with Keys.Values. It wraps each matching OpModeType in an OperationMode and
 * flattens every pass's frequency keys into parallel path and frequency arrays. Later calls refer
 * to a pass by its position in that list: GetIPath gathers a pass's hardware parameters into a
 * ScanPass, FillFreqState picks a filler by the setter's interface type, and PushInformation
 * streams the whole configuration into a data holder before closing it. OperationMode pre-builds
 * hashtables of CBUS values, CBUS correction parameters and HV correction values for its key, and
 * the remaining classes are property holders plus an XML file serializer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.ServiceModel;
using System.IO;
using System.Configuration;

using melvania.lib.RelPRVClasses;
using melvania.lib.Loaders;
using melvania.lib.Interfaces;


namespace melvania.lib.RelPRV
{
    /// <summary>
    /// Holds one resolved configuration; every field is assigned in the constructor and only read
    /// by the other members.
    /// </summary>
    public class MFConfig : IPrvConfiguration
    {
        /// <summary>
        /// Content the configuration was read from; every parameter reader and push method below
        /// goes through it.
        /// </summary>
        private RelPrvContent m_prv;

        /// <summary>
        /// The matched configuration entry; it stays null if no entry carries the constructor's
        /// key, and construction then throws.
        /// </summary>
        private ConfigurationType m_cfg;

        /// <summary>
        /// Operation modes in the order listed by the configuration; a pass number anywhere in this
        /// class is an index into this array.
        /// </summary>
        private OperationMode[] m_GivenPasses;

        /// <summary>
        /// Paths in the form "pass.freqkey", one per frequency across all passes, parallel to
        /// m_freqs.
        /// </summary>
        private string[] m_passes;
        private double[] m_freqs;
        /// <summary>
        /// Central distance handed to the data holder by PushInformation; it is only ever set to 0.
        /// </summary>
        private int m_zdis;

        /// <summary>
        /// Total frequency count over all passes, which is the length of both m_passes and m_freqs.
        /// </summary>
        private int m_nfreq;
        /// <summary>
        /// Number of keys in the configuration's operation mode list, equal to
        /// m_GivenPasses.Length.
        /// </summary>
        private int m_npass;

        /// <summary>
        /// Key of the matched configuration, later passed to PushAmpResolveConf.
        /// </summary>
        private string ConfKey;
        private string ConfName;

        /// <summary>
        /// Builds lookup keys that carry only the operation mode key; callers add FreqTypeKey when
        /// they need a per-frequency value.
        /// </summary>
        private ProcessKeys MakeKeys( OperationMode pass )
        {
            ProcessKeys keys = new ProcessKeys( );
            keys.OpModeKey = pass.Key;
            return keys;
        }

        /// <summary>
        /// Maps each frequency key accepted by res to its value. Hashtable.Add throws on a repeated
        /// key, so two matching frequency entries with the same key make construction fail.
        /// </summary>
        private Hashtable Freqs( ProcessKeys res )
        {
            Hashtable h = new Hashtable( );
            foreach ( FrequencyType ft in this.m_prv.Content.OperationModes.FrequencyGroup.Frequency )
                if ( res.CheckOpModeKey( ft.OpModeKey ) )
                    h.Add( ft.FreqTypeKey, ft.Value );
            return h;
        }

        /// <summary>
        /// Finds the first pass whose key equals sOpModeKey and asks it for the CBUS value named by
        /// prm's string form. It throws when no pass has that key, and OperationMode.GetCbusValue
        /// throws when the setting is missing.
        /// </summary>
        public virtual int CBUSParam( melvania.lib.Interfaces.CBUSParams prm, string sOpModeKey )
        {
            foreach ( OperationMode om in this.m_GivenPasses )
                if ( sOpModeKey == om.Key )
                {
                    string name = prm.ToString( );
                    return om.GetCbusValue( name );
                }
            throw new Exception( "CBUS settings for " + sOpModeKey + " not specified" );
        }

        /// <summary>
        /// Same search as CBUSParam, but an unknown operation mode key yields false instead of
        /// throwing.
        /// </summary>
        public virtual bool CBUSPresent( melvania.lib.Interfaces.CBUSParams prm, string sOpModeKey )
        {
            foreach ( OperationMode om in this.m_GivenPasses )
                if ( sOpModeKey == om.Key )
                {
                    string name = prm.ToString( );
                    return om.CBUSPresent( name );
                }
            return false;
        }

        /// <summary>
        /// Collects the hardware parameters of pass np into a new ScanPass on every call. It
        /// returns null for an index outside 0..m_npass-1, and the FillFreqState methods
        /// dereference that result without a check.
        /// </summary>
        private IPass GetIPath( int np )
        {
            if ( np < 0 || np >= this.m_npass )
                return null;
            OperationMode opms = this.m_GivenPasses[ np ];

            ScanPass res = new ScanPass( );
            ProcessKeys keys = MakeKeys( opms );
            res.BitGen18Params = m_prv.ReadBitGen18Params( keys );
            res.LFreqParams = this.m_prv.ReadMultiFreqLParams( keys );
            res.Heterodyne18Params = m_prv.ReadMultiHeter18Params( keys );
            // The converter reader depends on the 18 heterodyne parameters. With none, the H
            // frequency and ordinary converter parameters are read; otherwise the 18 converter
            // parameters are read and HFreqParams stays null.
            if ( res.Heterodyne18Params == null || res.Heterodyne18Params.Length == 0 )
            {
                res.HFreqParams = this.m_prv.ReadMultiFreqHParams( keys );
                res.ConvParams = this.m_prv.ReadMultiConvParams( keys );
            }
            else
            {
                res.ConvParams = this.m_prv.ReadMultiConv18Params( keys );
            }

            res.FSyntDivider= m_prv.FSyntDivider( keys );

            // WindowLength returns the first window length and reports the second through ilc.
            int ilc ;
            res.WindowLength = m_prv.WindowLength( keys, out ilc );
            res.WindowLength2 = ilc ;
            res.RefDividerA = m_prv.RefDividerA( keys );

            return res;
        }

        /// <summary>
        /// cfgKey must name an existing configuration, and each of its operation mode keys must
        /// name an existing OpModeType. Otherwise m_GivenPasses, or one of its slots, stays null
        /// and the summing loop below throws.
        /// </summary>
        public MFConfig( string cfgKey, RelPrvContent prv )
        {
            this.ConfKey = cfgKey;
            this.m_prv = prv;

            // The break only leaves the loop over one group's configurations, so if a later group
            // holds the same key, that entry replaces the earlier one.
            foreach ( ConfigurationGroupType cfg in prv.Content.Configurations.ConfigurationGroup )
                foreach ( ConfigurationType cft in cfg.Configuration )
                    if ( cft.ConfKey == cfgKey )
                    {
                        this.m_cfg = cft;
                        // For example, "A;B" gives two passes, with A as pass 0 and B as pass 1.
                        string[] opmodes = Keys.Values( cft.OpModeKey );
                        this.m_npass = opmodes.Length;
                        this.m_GivenPasses = new OperationMode[ this.m_npass ];
                        this.ConfName = cft.Name;
                        for ( int ikey = 0; ikey < opmodes.Length; ikey++ )
                        {
                            // Takes the first OpModeType with the key; a key listed twice in the
                            // configuration gets two separate OperationMode objects.
                            foreach ( OpModeType opm in prv.Content.OperationModes.OpModes )
                            {
                                if ( opm.OpModeKey == opmodes[ ikey ] )
                                {
                                    this.m_GivenPasses[ ikey ] = new OperationMode( prv.Content, opm );
                                    break;
                                }
                            }
                        }
                        break;
                    }
            this.m_zdis = 0;
            this.m_nfreq = 0;
            // Sums the per-pass frequency counts; for example, passes with 2 and 1 frequencies
            // give m_nfreq 3.
            foreach ( OperationMode op in this.m_GivenPasses )
                this.m_nfreq += op.NFreq;

            // Configurations marked for processing only skip reading frequency values, which
            // leaves m_freqs all zero.
            bool od = this.m_cfg.ForProcessingOnlySpecified ? m_cfg.ForProcessingOnly : false;

            this.m_passes = new string[ this.m_nfreq ];
            this.m_freqs = new double[ this.m_nfreq ];
            int ik = 0;
            // Flattens the passes in order: pass 0 with keys F1 and F2 plus pass 1 with key F3
            // give paths "0.F1", "0.F2" and "1.F3" at indexes 0 to 2. PushInformation repeats this
            // loop order, so its running index matches these arrays.
            for ( int ipass = 0; ipass < m_npass; ipass++ )
            {
                OperationMode opmp = m_GivenPasses[ ipass ];
                ProcessKeys procesKeys = MakeKeys( opmp );
                Hashtable hfreqs = this.Freqs( procesKeys );
                string[] freqis = opmp.Freqs ;
                for ( int ifr = 0; ifr < freqis.Length ; ifr++ )
                {
                    string idfreq = freqis[ ifr ] ;
                    this.m_passes[ ik ] = ipass.ToString( ) + "." + idfreq;
                    if ( !od )
                        this.m_freqs[ ik ] = ( double ) hfreqs[ idfreq ];
                    ik++;
                }
            }
        }

        #region IPrvConfiguration Members

        public IOperationMode[] OperationModes
        {
            get
            {
                // Returns the internal array itself, so changes made by a caller show up in this
                // configuration.
                return this.m_GivenPasses ;
            }
        }
        public IPrvContent ScannerInfo
        {
            get
            {
                return this.m_prv;
            }
        }
        /// <summary>
        /// Returns keys of the operation modes of this configuration
        /// </summary>
        public string[] GetOpModeKeys( )
        {
            // Keys are copied out in pass order, so index i holds the key of pass i.
            string[] opmodes = new string[ this.m_GivenPasses.Length ];
            int ikey = 0;
            foreach ( OperationMode opmk in this.m_GivenPasses )
            {
                opmodes[ ikey++ ] = opmk.Key;
            }
            return opmodes;
        }

        /// <summary>
        /// Returns path as "n_operationmode.m_frequency
        /// </summary>
        public string[] GetFreqPaths( )
        {
            // Returned without copying, unlike Freqs(), which hands out a fresh array.
            return this.m_passes;
        }

        public int NPass( )
        {
            return this.m_npass;
        }

        public IDeflectionInfo GetDeflectionInfo( )
        {
            // Deflection info is not per pass; it comes straight from the content.
            return this.m_prv.GetDeflInfo( );
        }

        public double[] Freqs( )
        {
            // Copied so that callers can change the result without touching m_freqs.
            double[] freqs = new double[ this.m_nfreq ];
            for ( int ii = 0; ii < this.m_nfreq; ii++ )
                freqs[ ii ] = this.m_freqs[ ii ];
            return freqs;
        }

        /// <summary>
        /// Gets gain value for each frequency and operation mode. Used for normalization of data
        /// </summary>
        /// <param name="nPath"></param>
        /// <param name="FreqTypeKey"></param>
        public double GetGainValue( int nPath, string FreqTypeKey )
        {
            // nPath is not range checked, so an invalid index throws IndexOutOfRangeException.
            OperationMode opms = m_GivenPasses[ nPath ];
            ProcessKeys procesKeys = MakeKeys( opms );
            procesKeys.FreqTypeKey = FreqTypeKey;
            return this.m_prv.ReadGainValue( procesKeys );
        }

        public int GetCbusValue( int nPath, string cbus_name )
        {
            OperationMode opms = this.m_GivenPasses[ nPath ];
            // The OperationMode adds its CBUS name prefix, so cbus_name is given without it.
            return opms.GetCbusValue( cbus_name );
        }

        public Hashtable GetCbusParams( int nPath, string cbus_name )
        {
            OperationMode opms = this.m_GivenPasses[ nPath ];
            return opms.GetCbusParams( cbus_name );
        }

        /// <summary>
        /// Parameters for set active utility file or write into history
        /// </summary>
        public IFrequencyData ConfigurationParameters( )
        {
            return new FreqVParamsImpl( this );
        }
        /// <summary>
        /// Full number of frequencies to be used in measurement. 
        /// </summary>
        /// <returns>full number of frequency in this configuration</returns>
        public int NFreq( )
        {
            return this.m_nfreq;
        }
       

        /// <summary>
        /// Push configuration to data holder. 
        /// </summary>
        /// <param name="ri">object to hold data</param>
        public void PushInformation( IRayInfoExSetter ri )
        {
            // The counts go first, before any per-frequency setter is requested by index, and
            // Close ends the sequence.
            ri.SetNFreq( this.m_npass, this.m_nfreq );
            this.m_prv.PushAmpResolveConf( this.ConfKey, ri );
            int iset = 0;
            // Passes the raw key list split from the configuration, in the same order as
            // m_GivenPasses.
            ri.SetOpModes( Keys.Values( m_cfg.OpModeKey ) );
            for ( int ipass = 0; ipass < m_npass; ipass++ )
            {
                OperationMode opmp = m_GivenPasses[ ipass ];
                ProcessKeys procesKeys = MakeKeys( opmp );

                string[] freqis = opmp.Freqs ;
                foreach ( string fidx in freqis )
                {
                    // The same ProcessKeys object is reused, and only its frequency key changes on
                    // each iteration, so each PushSinglePassRayCorr call sees the current
                    // frequency.
                    procesKeys.FreqTypeKey = fidx;
                    // iset counts frequencies in the constructor's flattening order, so
                    // m_passes[iset] is the path of exactly this pass and frequency.
                    IRayCorrSetter setter = ri.MakeFreqSetter( iset, this.m_passes[ iset ] );
                    m_prv.PushSinglePassRayCorr( procesKeys, setter );
                    iset++;
                }
            }
            m_prv.PushDeflectionData( ri );
            m_prv.PushTiltSensorData( ri );
            m_prv.PushDelayData( ri );
            int w2;
            // Window lengths are taken from pass 0 only; a configuration with no passes throws
            // here.
            int w1 = this.m_prv.WindowLength( MakeKeys( this.m_GivenPasses[ 0 ] ), out w2 );
            double fcr = m_prv.GetFCrystal( );
            ri.SetConvParams( w1, w2, fcr );
            ri.SetFreqSet( m_cfg.AmbTypeKey);
            ri.SetCentralDistance( m_zdis );
            ri.Close( );
        }
        /// <summary>
        /// Заполняет интерфейс P2_IFreqState данными из контейнера
        /// </summary>
        /// <param name="res">P2_IFreqState на заполнение</param>
        /// <param name="ipass">путь</param>
        public void FillFreqState( IFreqStateSetter res, int ipass )
        {
            // The interface checks run in this order and the first match wins, so an object
            // implementing IFreqStateSetterHH is filled that way even if it also implements the
            // others. Anything else is cast to IFreqStateSetterBR18, which throws
            // InvalidCastException if the object does not implement it.
            if ( res is IFreqStateSetterHH )
            {
                this.FillFreqStateLHH( ( IFreqStateSetterHH )res, ipass );
                return;
            }
            if ( res is IFreqStateSetterHH_Ex )
            {
                this.FillFreqStateLHH_Ex( ( IFreqStateSetterHH_Ex )res, ipass );
                return;
            }
            if ( res is IFreqStateSetterH )
            {
                this.FillFreqStateLH( ( IFreqStateSetterH )res, ipass );
                return;
            }
            this.FillFreqState18( ( IFreqStateSetterBR18 )res, ipass );
        }
        /// <summary>
        /// Заполняет интерфейс P2_IFreqState для 18 ГГц данными из контейнера
        /// </summary>
        /// <param name="res">P2_IFreqState на заполнение</param>
        /// <param name="ipass">путь</param>
        private void FillFreqState18( IFreqStateSetterBR18 res, int ipass )
        {
            // Expects a pass read through the 18 heterodyne branch of GetIPath, because
            // BitGen18Params, ConvParams and Heterodyne18Params are all used without null checks.
            IPass PReg = this.GetIPath( ipass );

            res.SetCommonData( this.m_prv.GetFCrystal( ), PReg.RefDividerA, PReg.WindowLength );

            IBitGen18Params BGN = PReg.BitGen18Params;
            res.SetBitGenParams( BGN.RateCoeff, BGN.LSeq, BGN.NFreq, BGN.GenType, BGN.NPeriods, BGN.Coeffs, BGN.BitSeq );

            foreach ( IConvParams conv in PReg.ConvParams )
            {
                res.SetConvParams( conv.ID, conv.NPeriods );
            }
            foreach ( IHeterodyne18Params Htd in PReg.Heterodyne18Params )
            {
                // Osc names are matched without regard to case, and a null or unrecognised name
                // selects oscillator 0; for example, "OSC2" gives 2 and "Osc3" gives 0.
                int osc = 0;
                if ( Htd.Osc != null )
                {
                    switch ( Htd.Osc.ToLower( ) )
                    {
                        case "osc0":
                            osc = 0;
                            break;
                        case "osc1":
                            osc = 1;
                            break;
                        case "osc2":
                            osc = 2;
                            break;
                    }
                }
                // The divider comes from the pass, not from the heterodyne entry's own
                // FSyntDivider.
                res.SetHeterodyneParams( Htd.Id, Htd.Multiplier, PReg.FSyntDivider, Htd.DivK, osc );
            }

        }
        /// <summary>
        /// Fills a setter with one high-frequency synthesizer, using only the first HFreqParams
        /// entry and the first LFreqParams entry. Each section is skipped when its array is null or
        /// empty.
        /// </summary>
        private void FillFreqStateLH( IFreqStateSetterH res, int ipass )
        {
            IPass PReg = this.GetIPath( ipass );
            IHFreqParams[] hfreqs = PReg.HFreqParams;
            if ( hfreqs != null && hfreqs.Length > 0 )
            {
                IHFreqParams hfreq = hfreqs[ 0 ];

                // The pass divider goes with the multipliers, while RefDividerA is set separately
                // as the synthesizer divider.
                res.SetSynthParams( hfreq.MultiplierS, hfreq.MultiplierH, PReg.FSyntDivider );

                res.SetSynthDivider( PReg.RefDividerA );
            }
            if ( PReg.LFreqParams != null && PReg.LFreqParams.Length > 0 )
                {
                    ILFreqParams lfreq = PReg.LFreqParams[ 0 ];
                    res.SetLowFreqParams( lfreq.RefDividerB, true );
                }
            // Converter 0 is the low-frequency one and gets only ADC1; any other ID is sent as a
            // high-frequency converter with both ADCs.
            if ( PReg.ConvParams != null )
            {                
                foreach ( IConvParams conv in PReg.ConvParams )
                {
                    if ( conv.ID == 0 )
                    {
                        res.SetLFConvParams( conv.ID, PReg.WindowLength, conv.NPeriods, conv.ADC1 );
                        continue;
                    }
                    res.SetHFConvParams( conv.ID, PReg.WindowLength, conv.NPeriods, conv.ADC0, conv.ADC1 );
                }
            }
        }

        /// <summary>
        /// Fills a setter with two synthesizers: slot 0 for the signal oscillator and slot 1 for
        /// the other one.
        /// </summary>
        private void FillFreqStateLHH( IFreqStateSetterHH res, int ipass )
        {
            IPass PReg = this.GetIPath( ipass );
            IHFreqParams osc0 = null;
            IHFreqParams osc1 = null;
            if ( PReg.HFreqParams != null && PReg.HFreqParams.Length > 0 )
            {
                // RoleS is "Signal" for every Osc except exactly "Osc1", so entries with Osc
                // "Osc1" go to slot 1 and all others go to slot 0. A later entry in the same slot
                // replaces an earlier one.
                foreach ( IHFreqParams hfreq in PReg.HFreqParams )
                {
                    if ( hfreq != null )
                    {
                        if ( hfreq.RoleS == "Signal" )
                            osc0 = hfreq;
                        else
                            osc1 = hfreq;
                    }
                }
            }
            // A slot with no entry is still set, with all values zero. DivK is passed only for
            // slot 0, and slot 1 always gets 0.
            if ( osc0 != null )
                res.SetSynthParams( 0, osc0.MultiplierS, osc0.MultiplierH, PReg.FSyntDivider, osc0.DivK );
            else
                res.SetSynthParams( 0, 0, 0, 0, 0 );
            if ( osc1 != null )
                res.SetSynthParams( 1, osc1.MultiplierS, osc1.MultiplierH, PReg.FSyntDivider, 0 );
            else
                res.SetSynthParams( 1, 0, 0, 0, 0 );

            res.SetSynthDivider( PReg.RefDividerA );

            if ( PReg.LFreqParams != null && PReg.LFreqParams.Length > 0 )
            {
                ILFreqParams lfreq = PReg.LFreqParams[ 0 ];
                res.SetLowFreqParams( lfreq.RefDividerB, true );
            }
            if ( PReg.ConvParams != null )
            {
                foreach ( IConvParams conv in PReg.ConvParams )
                {
                    // Converter IDs map 0 to low frequency, 1 to synthesizer 0 and 2 to
                    // synthesizer 1; any other ID is ignored.
                    switch ( conv.ID )
                    {
                        case 0:
                            res.SetLFConvParams( conv.ID, PReg.WindowLength, conv.NPeriods, conv.ADC1 );
                            break;
                        case 1:
                            res.SetHFConvParams( 0, conv.ID, PReg.WindowLength, conv.NPeriods, conv.ADC0, conv.ADC1 );
                            break;
                        case 2:
                            res.SetHFConvParams( 1, conv.ID, PReg.WindowLength, conv.NPeriods, conv.ADC0, conv.ADC1 );
                            break;
                    }
                }
            }

        }
        /// <summary>
        /// Same synthesizer handling as FillFreqStateLHH, but the low-frequency part can come from
        /// the bit generator, and converters are passed on without mapping by ID.
        /// </summary>
        private void FillFreqStateLHH_Ex( IFreqStateSetterHH_Ex res, int ipass )
        {
            IPass PReg = this.GetIPath( ipass );
            IHFreqParams osc0 = null;
            IHFreqParams osc1 = null;
            if ( PReg.HFreqParams != null && PReg.HFreqParams.Length > 0 )
            {
                foreach ( IHFreqParams hfreq in PReg.HFreqParams )
                {
                    if ( hfreq != null )
                    {
                        if ( hfreq.RoleS == "Signal" )
                            osc0 = hfreq;
                        else
                            osc1 = hfreq;
                    }
                }
            }
            if ( osc0 != null )
                res.SetSynthParams( 0, osc0.MultiplierS, osc0.MultiplierH, PReg.FSyntDivider, osc0.DivK );
            else
                res.SetSynthParams( 0, 0, 0, 0, 0 );
            if ( osc1 != null )
                res.SetSynthParams( 1, osc1.MultiplierS, osc1.MultiplierH, PReg.FSyntDivider, 0 );
            else
                res.SetSynthParams( 1, 0, 0, 0, 0 );

            res.SetSynthDivider( PReg.RefDividerA );
            if ( PReg.LFreqParams != null && PReg.LFreqParams.Length > 0 )
            {
                ILFreqParams lfreq = PReg.LFreqParams[ 0 ];
                res.SetLowFreqParams( lfreq.RefDividerB, true );
            }
            else if ( PReg.BitGen18Params != null )
            {
                // The bit generator sequence is used only when there is no LFreqParams entry and
                // BitGen18Params was read.
                IBitGen18Params big = PReg.BitGen18Params;
                res.SetLowFreqBitSeq( big.LSeq, big.NFreq, big.GenType, big.NPeriods, big.Coeffs, big.BitSeq );
            }
             
            if ( PReg.ConvParams != null )
            {
                foreach ( IConvParams conv in PReg.ConvParams )
                {
                    // Every converter is passed through with its own ID and both ADC values,
                    // whatever that ID is.
                    res.SetConvParams( conv.ID, PReg.WindowLength, conv.NPeriods, conv.ADC0, conv.ADC1 );
                }
            }
        }
        #endregion IPrvConfiguration Members
    }

    /// <summary>
    /// Settings of one converter as read from the content; its ID decides how the FillFreqState
    /// methods route it.
    /// </summary>
    public class ConvParams : IConvParams
    {
        private int m_ID;
        private int m_ADC0;
        private int m_ADC1;
        private int m_NPeriods;
        private bool m_Active;
       
        public int ID
        {
            get
            {
                return this.m_ID;
            }
            set
            {
                this.m_ID = value;
            }
        }
        public int ADC0
        {
            get
            {
                return this.m_ADC0;
            }
            set
            {
                this.m_ADC0 = value;
            }
        }
        public int ADC1
        {
            get
            {
                return this.m_ADC1;
            }
            set
            {
                this.m_ADC1 = value;
            }
        }
        public int NPeriods
        {
            get
            {
                return this.m_NPeriods;
            }
            set
            {
                this.m_NPeriods = value;
            }
        }
        public bool Active
        {
            get
            {
                return this.m_Active;
            }
            set
            {
                this.m_Active = value;
            }
        }

      
    }

    /// <summary>
    /// Low-frequency settings; the fillers read only RefDividerB.
    /// </summary>
    public class LFreqParams : ILFreqParams
    {
        private int m_RefDividerB;

        #region ILFreqParams Members

        public int RefDividerB
        {
            get
            {
                return this.m_RefDividerB;
            }
            set
            {
                this.m_RefDividerB = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// Settings of one high-frequency synthesizer; RoleS and RoleH are derived from Osc rather than
    /// stored.
    /// </summary>
    public class HFreqParams : IHFreqParams
    {
        private string m_Osc;
        private bool m_Active;
        private int m_MultiplierS;
        private int m_MultiplierH;
        private int m_FSyntDivider;
        private int m_DivK;
        #region IHFreqParams Members

        public int FSyntDivider
        {
            get
            {
                return this.m_FSyntDivider;
            }
            set
            {
                this.m_FSyntDivider= value;
            }
        }
        public string Osc
        {
            get
            {
                return this.m_Osc;
            }
            set
            {
                this.m_Osc = value;
            }
        }
        /// <summary>
        /// Uses an exact, case-sensitive compare: only "Osc1" gives "Signal1", while null, "osc1"
        /// or anything else gives "Signal".
        /// </summary>
        public string RoleS
        {
            get
            {
                if ( this.m_Osc == "Osc1" )
                    return "Signal1";
                else
                    return "Signal";
            }
        }
        /// <summary>
        /// Uses the same rule as RoleS to pick the heterodyne role.
        /// </summary>
        public string RoleH
        {
            get
            {
                if ( this.m_Osc == "Osc1" )
                    return "Heterodyne1";
                else
                    return "Heterodyne";
            }
        }
        public bool Active
        {
            get
            {
                return this.m_Active;
            }
            set
            {
                this.m_Active = value;
            }
        }
        public int MultiplierS
        {
            get
            {
                return this.m_MultiplierS;
            }
            set
            {
                this.m_MultiplierS = value;
            }
        }
        public int MultiplierH
        {
            get
            {
                return this.m_MultiplierH;
            }
            set
            {
                this.m_MultiplierH = value;
            }
        }
        public int DivK
        {
            get
            {
                return this.m_DivK;
            }
            set
            {
                this.m_DivK = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// Settings of one heterodyne entry; FillFreqState18 turns Osc into an oscillator number and
    /// uses the pass divider instead of this FSyntDivider.
    /// </summary>
    public class Heterodyne18Params : IHeterodyne18Params
    {
        private int m_Id;
        private string m_Osc;
        private int m_Multiplier;
        private int m_FSyntDivider;
        private int m_DivK;
        #region IHeterodyne18Params Members

        public int Id
        {
            get
            {
                return this.m_Id;
            }
            set
            {
                this.m_Id = value;
            }
        }
        public int FSyntDivider
        {
            get
            {
                return this.m_FSyntDivider;
            }
            set
            {
                this.m_FSyntDivider = value;
            }
        }
        public string Osc
        {
            get
            {
                return this.m_Osc;
            }
            set
            {
                this.m_Osc = value;
            }
        }
        public int Multiplier
        {
            get
            {
                return this.m_Multiplier;
            }
            set
            {
                this.m_Multiplier = value;
            }
        }
        public int DivK
        {
            get
            {
                return this.m_DivK;
            }
            set
            {
                this.m_DivK = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// Bit generator settings, passed as a group to SetBitGenParams or SetLowFreqBitSeq.
    /// </summary>
    public class BitGen18Params : IBitGen18Params
    {
        int m_NFreq;
        int m_RateCoeff;
        int m_LSeq;

        int[] m_NPeriods;
        double[] m_Coeffs;
        private string m_GenType;
        private string m_BitSeq;

        #region IBitGen18Params Members

        public int RateCoeff
        {
            get
            {
                return this.m_RateCoeff;
            }
            set
            {
                this.m_RateCoeff = value;
            }
        }

        public int NFreq
        {
            get
            {
                return this.m_NFreq;
            }
            set
            {
                this.m_NFreq = value;
            }
        }

        public int LSeq
        {
            get
            {
                return this.m_LSeq;
            }
            set
            {
                this.m_LSeq = value;
            }
        }

        public string GenType
        {
            get
            {
                return this.m_GenType;
            }
            set
            {
                this.m_GenType = value;
            }
        }
        public int[] NPeriods
        {
            get
            {
                return this.m_NPeriods;
            }
            set
            {
                this.m_NPeriods = value;
            }
        }

        public double[] Coeffs
        {
            get
            {
                return this.m_Coeffs;
            }
            set
            {
                this.m_Coeffs = value;
            }
        }

        public string BitSeq
        {
            get
            {
                return this.m_BitSeq;
            }
            set
            {
                this.m_BitSeq = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// Per-pass parameter bundle built fresh by MFConfig.GetIPath; which arrays are filled depends
    /// on whether the pass has 18 heterodyne parameters.
    /// </summary>
    class ScanPass : IPass
    {
        private double[] m_Freqs;
        private int m_FSyntDivider;
        private int m_WindowLength;
        private int m_WindowLength2;
        private int m_RefDividerA;
        private IHFreqParams[] m_HFreqParams;
        private ILFreqParams[] m_LFreqParams;
        private IConvParams[] m_ConvParams;
        private IHeterodyne18Params[] m_Het18Params;
        private IBitGen18Params m_BitGen18Params;
        #region IPass Members

        public double[] Freqs
        {
            get
            {
                return this.m_Freqs;
            }
            set
            {
                this.m_Freqs = value;
            }
        }

        public int FSyntDivider
        {
            get
            {
                return this.m_FSyntDivider;
            }
            set
            {
                this.m_FSyntDivider = value;
            }
        }

        public int RefDividerA
        {
            get
            {
                return this.m_RefDividerA;
            }
            set
            {
                this.m_RefDividerA = value;
            }
        }

        public int WindowLength
        {
            get
            {
                return this.m_WindowLength;
            }
            set
            {
                this.m_WindowLength = value;
            }
        }

        public int WindowLength2
        {
            get
            {
                return this.m_WindowLength2;
            }
            set
            {
                this.m_WindowLength2 = value;
            }
        }

        public IHFreqParams[] HFreqParams
        {
            get
            {
                return this.m_HFreqParams;
            }
            set
            {
                this.m_HFreqParams = value;
            }
        }

        public ILFreqParams[] LFreqParams
        {
            get
            {
                return this.m_LFreqParams;
            }
            set
            {
                this.m_LFreqParams = value;
            }
        }

        public IConvParams[] ConvParams
        {
            get
            {
                return this.m_ConvParams;
            }
            set
            {
                this.m_ConvParams = value;
            }
        }

        public IHeterodyne18Params[] Heterodyne18Params
        {
            get
            {
                return this.m_Het18Params;
            }
            set
            {
                this.m_Het18Params = value;
            }
        }

        public IBitGen18Params BitGen18Params
        {
            get
            {
                return this.m_BitGen18Params;
            }
            set
            {
                this.m_BitGen18Params = value;
            }
        }

        #endregion
    }


    /// <summary>
    /// Writes an object to an XML file with the corr and hwc namespace prefixes declared.
    /// </summary>
    public class ZendenixSerializer
    {
        public static void Serialize( string fn, object ob )
        {
            try
            {

                System.Xml.Serialization.XmlSerializerNamespaces ns =
                         new System.Xml.Serialization.XmlSerializerNamespaces( );
                // Each prefix is bound to a namespace URI equal to its own name.
                ns.Add( "corr", "corr" );
                ns.Add( "hwc", "hwc" );
                // Создаем сериализатор
                XmlSerializer x = new XmlSerializer( ob.GetType( ) );
                // Сериализуем объекты в файл
                Stream fs = File.Open( fn, FileMode.Create );
                // The serializer is built for ob's runtime type, and the file opened with
                // FileMode.Create is emptied first if it already exists.
                x.Serialize( fs, ob, ns );
                fs.Close( );
            }
            catch ( System.Exception e )
            {
                // Any failure, including a null ob, is rethrown as a plain Exception carrying only
                // the prefixed message, so the original exception type is not passed on.
                throw new System.Exception( "ZendenixSerializer: " + e.Message );
            }
        }
    }

    class Keys
    {
        /// <summary>
        /// Splits a semicolon list without trimming or dropping empty items: "A;B" gives two items,
        /// "A;;B" gives three with an empty middle one, and a null argument throws.
        /// </summary>
        public static string[] Values( string _ks )
        {
            return _ks.Split( new Char[] { ';' } );
        }
    }

    #region OperationMode


    /// <summary>
    /// One operation mode, whose frequency keys and CBUS tables are built once in the constructor;
    /// GetCbusValue, GetCbusParams and CBUSPresent instead rescan the CBUS settings on each call.
    /// </summary>
    public class OperationMode : IOperationMode
    {
        /// <summary>
        /// The whole parameter content, kept for the later CBUS lookups.
        /// </summary>
        private PARAMETERS m_zendenix;
        private OpModeType m_opm;

        /// <summary>
        /// Frequency keys for this mode in content order, excluding null and "None".
        /// </summary>
        private string[] m_freqs;
        private Hashtable m_ht_pars_vals;
        private Hashtable m_ht_pars_params;
        private Hashtable hv_corr_vals;

        /// <summary>
        /// Maps each CBUS setting name to its parsed integer value, for settings accepted by
        /// CheckOpModeKey.
        /// </summary>
        public Hashtable CBUSVals
        {
            get
            {
                return this.m_ht_pars_vals;
            }
            set
            {
                this.m_ht_pars_vals = value;
            }
        }

        /// <summary>
        /// Maps each CBUS setting name to its correction table, only for settings with TCorrEnabled
        /// specified.
        /// </summary>
        public Hashtable CBUSParams
        {
            get
            {
                return this.m_ht_pars_params;
            }
            set
            {
                this.m_ht_pars_params = value;
            }
        }

        /// <summary>
        /// HV correction values under the keys HV_A, HV_B, HV_T0 and HV_V0; empty when the content
        /// has no HVCorrectionPC or no entry matches.
        /// </summary>
        public Hashtable HVcorr
        {
            get
            {
                return this.hv_corr_vals;
            }
        }
        /// <summary>
        /// Derived from the frequency key list, so it always equals Freqs.Length.
        /// </summary>
        public int NFreq
        {
            get
            {
                return this.m_freqs.Length;
            }
        }
        public string[] Freqs
        {
            get
            {
                return this.m_freqs;
            }
        }

        public OperationMode( melvania.lib.RelPRVClasses.PARAMETERS zendenix, melvania.lib.RelPRVClasses.OpModeType opm )
        {
            this.m_opm = opm;
            this.m_zendenix = zendenix;
            // Frequency entries are filtered with ProcessKeys.CheckOpModeKey, the same test
            // MFConfig.Freqs uses, so the keys listed here are later looked up in that table.
            ProcessKeys opm_processing = new ProcessKeys( );
            opm_processing.OpModeKey = this.m_opm.OpModeKey;
            List<string> to_freqs = new List<string>( );
            foreach ( FrequencyType ft in this.m_zendenix.OperationModes.FrequencyGroup.Frequency )
                if ( opm_processing.CheckOpModeKey( ft.OpModeKey ) && ft.FreqTypeKey != null && ft.FreqTypeKey != "None" )
                    to_freqs.Add( ft.FreqTypeKey );
            this.m_freqs = to_freqs.ToArray( );
            // CreateTable reads Key, which depends on m_opm, so it must run after m_opm is
            // assigned.
            this.CreateTable( );
        }

        private void CreateTable( )
        {
            this.m_ht_pars_vals = new Hashtable( );
            hv_corr_vals = new Hashtable( );
            this.m_ht_pars_params = new Hashtable( );
            ProcessKeys opm_processing = new ProcessKeys( );
            opm_processing.OpModeKey = this.Key;
            // These tables use CheckOpModeKey, while the lookups further down split OpModeKey
            // themselves and compare each part exactly.
            foreach ( CBUS_ParameterType nip in this.m_zendenix.HardwareSettings.CBUS_Settings )
                if ( opm_processing.CheckOpModeKey( nip.OpModeKey ) )
                {
                    // Int32.Parse throws on a non-numeric value, and a second accepted setting
                    // with the same name makes Hashtable.Add throw, so construction fails in both
                    // cases.
                    this.m_ht_pars_vals.Add( nip.Name, Int32.Parse( nip.Value ) );
                    Hashtable pars = this.CreateParsHT( nip );
                    if ( pars != null )
                        this.m_ht_pars_params.Add( nip.Name, pars );
                }
            // If more than one HV entry is accepted for this mode, the second Add of HV_A throws.
            if ( this.m_zendenix.FunctionalConfiguration.HVCorrectionPC != null )
                foreach ( HVParametersType hpr in this.m_zendenix.FunctionalConfiguration.HVCorrectionPC.Parameters )
                    if ( opm_processing.CheckOpModeKey( hpr.OpModeKey ) )
                    {
                        hv_corr_vals.Add( "HV_A", hpr.HV_A );
                        hv_corr_vals.Add( "HV_B", hpr.HV_B );
                        hv_corr_vals.Add( "HV_T0", hpr.HV_T0 );
                        hv_corr_vals.Add( "HV_V0", hpr.HV_V0 );
                    }
        }

        /// <summary>
        /// Looks the name up with the prefix CBUS_P_S3D, so "X" becomes "CBUS_P_S3DX". A setting
        /// without OpModeKey applies to every mode; otherwise one of its semicolon-separated keys
        /// must equal this mode's key exactly. The first qualifying entry wins, and the method
        /// throws if none qualifies.
        /// </summary>
        public int GetCbusValue( string name )
        {
            name = "CBUS_P_S3D" + name;
            foreach ( CBUS_ParameterType nip in this.m_zendenix.HardwareSettings.CBUS_Settings )
            {
                if ( nip.Name == name )
                {
                    if ( nip.OpModeKey == null )
                        return Int32.Parse( nip.Value );
                    foreach ( string opmkey in Keys.Values( nip.OpModeKey ) )
                        if ( opmkey == this.m_opm.OpModeKey )
                            return Int32.Parse( nip.Value );
                }
            }
            throw new Exception( "CBUS settings for " + name + " not specified" );
        }

        /// <summary>
        /// Returns null unless TCorrEnabled was specified, and reports HasAutoMode as true whenever
        /// Auto is true.
        /// </summary>
        private Hashtable CreateParsHT( CBUS_ParameterType prm )
        {
            return prm.TCorrEnabledSpecified ? new Hashtable {{"A",prm.A},
{"B",prm.B},{"T0",prm.T0},{"V0",prm.V0},{"TCorrEnabled",prm.TCorrEnabled},{"Auto",prm.Auto},{"HasAutoMode",prm.HasAutoMode
|| prm.Auto}} : null;
        }

        /// <summary>
        /// Same matching as GetCbusValue, but returns the correction table, or null when no setting
        /// qualifies or the matching setting has no TCorrEnabled.
        /// </summary>
        public Hashtable GetCbusParams( string name )
        {
            name = "CBUS_P_S3D" + name;
            foreach ( CBUS_ParameterType nip in this.m_zendenix.HardwareSettings.CBUS_Settings )
            {
                if ( nip.Name == name )
                {
                    if ( nip.OpModeKey == null )
                        return this.CreateParsHT( nip );
                    foreach ( string opmkey in Keys.Values( nip.OpModeKey ) )
                        if ( opmkey == this.m_opm.OpModeKey )
                            return this.CreateParsHT( nip );
                }
            }
            return null;
        }

        /// <summary>
        /// Same matching as GetCbusValue, reporting a match as true instead of parsing its value.
        /// </summary>
        public bool CBUSPresent( string name )
        {
            name = "CBUS_P_S3D" + name;
            foreach ( CBUS_ParameterType nip in m_zendenix.HardwareSettings.CBUS_Settings )
            {
                if ( nip.Name == name )
                {
                    if ( nip.OpModeKey == null )
                        return true;
                    foreach ( string opmkey in Keys.Values( nip.OpModeKey ) )
                        if ( opmkey == this.m_opm.OpModeKey )
                            return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Key of the wrapped OpModeType; MFConfig matches passes against it.
        /// </summary>
        public string Key
        {
            get
            {
                return this.m_opm.OpModeKey;
            }
        }
    }

    #endregion
}
