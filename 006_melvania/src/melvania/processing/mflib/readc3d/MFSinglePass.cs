/*
 * Reads one scan file section by section. It accumulates per-frequency crosstalk from calibration
 * sections, then corrects each point of work sections and hands the amplitude/distance results,
 * with their angles, to an MFProcessPoint. ProcessSection dispatches on the section tag: tag 0 is
 * a comment carrying temperatures, the units digit is the section kind, the tens digit the pass,
 * and tag/100 the reader format. Crosstalk sections must come before the work sections that use
 * their means. While work points are read, the reader calls back _AddTilt, whose samples are
 * fitted per axis and reported through the tilt setter in DoClose.
 */
using System;

namespace melvania.processing.mflib.readc3d
{
    using melvania.CorrLib;
    using melvania.lib.Gen;
    using norlania.lib.math;
    using melvania.processing.mflib.common;

    public class MFSinglePass : MFProcSection
    {
        /// <summary>
        /// Largest angle step between consecutive points, in converted angle units, that is not
        /// flagged as a jump.
        /// </summary>
        const double MaxStep=2000000;

        RayInfoEx m_conf;
        int m_npass;
        int m_nfreq;
        int m_nfreqpp;
        double[] m_Temp;
        /// <summary>
        /// Per frequency index: sum of x, sum of y, point count, sum of x²+y², and sum of the base
        /// magnitude, all taken from crosstalk sections.
        /// </summary>
        double[,] m_XT;
        /// <summary>
        /// Collect rows 1, cos(pan), sin(pan) with the measured tilt; GetBest yields three
        /// coefficients for each axis.
        /// </summary>
        SQMatr m_TiltX;
        SQMatr m_TiltY;
        MFSetTiltResult m_TiltRes;
        int m_TiltWL;

        /// <summary>
        /// Pass filter: -1 accepts every pass, while any other value skips sections of other
        /// passes.
        /// </summary>
        public int NPass=-1;
        CorrContext[] m_ctxs;
        C3DSectHeader m_Header;
        int m_pass;
        int[] m_fidx;
        TimeoutHandler m_timeout=new TimeoutHandler();
        double MinErrAmp=1000;
        int NErrPts=0;
        double MaxErrAmp=0;
        MFProcessPoint m_Proc;
        DynamicIntArray m_pointbuf;
        IC3DSectReader m_ird;
        bool m_printStat;
        /// <summary>
        /// Allocates one CorrContext and one crosstalk accumulator row per configured frequency,
        /// plus a point buffer of 1024*1024 ints shared with the section readers. m_pass starts at
        /// -1, so the first section always runs the pass setup.
        /// </summary>
        public MFSinglePass(RayInfoEx conf, bool _printStat) {
            m_printStat=_printStat;
            m_conf=conf;
            m_npass=conf.NPasses();
            m_nfreq=conf.NFreqs();
            m_ctxs=new CorrContext[m_nfreq];
            m_pointbuf=new DynamicIntArray(1024*1024);
            for(int i=0; i<m_nfreq; i++) {
                m_ctxs[i]=new CorrContext();
            }
            m_XT=new double[m_nfreq,5];
            m_Temp=new double[4];
            m_LastAngles=new int[2];
            m_TiltX=new SQMatr(3);
            m_TiltY=new SQMatr(3);
            m_pass=-1;
        }

        public void SetProcessor(MFProcessPoint proc) {
            m_Proc=proc;
        }

        public void SetTiltSetter(MFSetTiltResult _tres) {
            m_TiltRes=_tres;
        }

        /// <summary>
        /// WorkSect is true only when the processor accepted a work section. lastPan is then the ya
        /// of the last point that passed TestAngles, otherwise 0.
        /// </summary>
        public override void ProcessSection(int tag, int len, MFC3DFile src, out bool WorkSect, out int lastPan)
        {
            WorkSect=false;
            lastPan=0;
            if(tag == 0) {
                ProcessComment(src,len); // For temperatures!
                return;
            }
            // Example: tag 1124 gives rest 4 (work), np 2 (pass 2) and idx 11 (MFC3DSectReader).
            int rest=tag%10;
            int np=(tag%100)/10;
            if(NPass >= 0 && np != NPass) return;
            // On a pass change, the processor is told the new pass and the frequency count for
            // that pass is refreshed.
            if(np != m_pass) {
                if(m_Proc != null) m_Proc.SetNPass(np);
                m_pass=np;
                m_nfreqpp= (m_conf.FreqsForPass(np)).Length;
            }
            int idx=tag/100;
            // Only kinds 3 and 5 (crosstalk) and kind 4 (work) are read, and only for a pass below
            // NPasses().
            if((rest != 3 && rest != 5 && rest != 4) || (m_pass< 0 || m_pass >= m_npass)) return;
            if(idx == 11) {
                m_ird=new MFC3DSectReader(src,len,m_pointbuf);
            } else if(idx == 12) m_ird=new MFC5SectReader(src,len,m_pointbuf);
            else if(idx == 8) m_ird=new C3DSectReader(src,len,m_pointbuf);
            if(m_ird == null) return;
            double d0, dload;
            if(m_conf.GetDelayInfo(out d0, out dload)) m_ird.SetDelay(d0,dload);
            int ax0, ay0, ax, ay;
            ax0=0; ay0=0;
            // The deflector's conversion of angle (0,0) gives a pan offset, which shifts the
            // header's pan range.
            m_conf.Deflector.ToAngRI(ax0,ay0,out ax,out ay);
            m_Header=m_ird.ReadInfo();
            m_Header.PanStart+=ay;
            m_Header.PanEnd+=ay;
            m_fidx=m_conf.FreqsForPass(m_pass);
            if(rest == 3 || rest == 5) ProcessXTalk();
            else if(rest == 4) {
                // SetProcessor must have been called before any work section arrives, because
                // m_Proc is used here directly; the processor may decline the section by its
                // header.
                if(!m_Proc.WantSect(m_Header)) return;
                WorkSect=true;
                m_timeout.Start(10000,"ProcessWork");
                ProcessWork(out lastPan);
                m_timeout.Stop();
            }
        }
        /// <summary>
        /// The value is read only for names that start with T_ or equal UserPanZero. The laser,
        /// receiver and board temperatures are parsed and copied into every frequency's
        /// CorrContext; other names change nothing.
        /// </summary>
        private void ProcessComment(MFC3DFile file, int len) 
        {
            string nm=file.ReadCommentName();
            if(nm.Length == len) return; // No value
            string val=null;
            if(nm.StartsWith("T_") || nm == "UserPanZero") {
                val=file.ReadCommentRest();
                if(m_printStat)
                    LogWin.Default.Log.WriteLine(nm+" = "+val);
            }
            switch(nm) {
            case "T_BEFORE_0":
            case "T_BEFORE0":
            case "T_BEFORE_LASER":
                m_Temp[0]=InvDouble.Parse(val);
                foreach(CorrContext ctx in m_ctxs) ctx.TempLaser=m_Temp[0];
                break;
            case "T_BEFORE1":
            case "T_BEFORE_RECEIVER":
                m_Temp[1]=InvDouble.Parse(val);
                foreach(CorrContext ctx in m_ctxs) ctx.TempReceiver=m_Temp[1];
                break;
            case "T_BEFORE2":
            case "T_BEFORE_BOARD":
                m_Temp[2]=InvDouble.Parse(val);
                foreach(CorrContext ctx in m_ctxs) ctx.TempBoard=m_Temp[2];
                break;
            default:
                return;
            }
        }

        /// <summary>
        /// Adds the points of a crosstalk section to m_XT. Each record holds a first word at
        /// c[ic-1], then four words per file frequency (x, y and a second pair whose magnitude is
        /// summed as the base), then the angle words. Only frequencies present in both the file and
        /// the pass configuration are summed. A point counts only if its first word is nonzero and
        /// its first angle word plus the pan offset lies in -2^29..2^29-1.
        /// </summary>
        private void ProcessXTalk()
        {
            int nffile=m_Header.NFreq;
            int nf=nffile;
            if(nffile != m_fidx.Length) {
                nf=Math.Min(nffile,m_fidx.Length);
            }
            int npt;
            int[] c;
            int pt;
            npt=m_ird.ReadAllPoints(out c, out pt, false, null);
            // The deflector's GetAX value is multiplied by 2^32/(360*3600) and rounded to give the
            // offset.
            int pan=MyMath.IRound(m_conf.Deflector.GetAX()*(4294967296.0/(360*3600)));
            uint fadr0=(uint)1<<29;
            uint fadr1=(uint)1<<30;
            int ic=1;
            for(int ip=0; ip < npt; ip++) {
                int ic0=c[ic+(nffile*4)]+pan;
                // Adding 2^29 maps -2^29..2^29-1 onto 0..2^30-1, so one unsigned comparison checks
                // both bounds. Example: ic0 = -2^29 gives 0 and passes, while ic0 = 2^29 gives
                // 2^30 and fails.
                if(((uint)(ic0+fadr0))<fadr1) {
                    if(c[ic-1]!=0) {
                        for(int fr=0; fr<nf; fr++) {
                            int fidx=m_fidx[fr];
                            double x=c[ic+fr*4],y=c[ic+(fr*4+1)];
                            // Sums are keyed by the configured frequency index, not by the
                            // frequency's position in the file.
                            m_XT[fidx,0]+=x;
                            m_XT[fidx,1]+=y;
                            m_XT[fidx,2]++;
                            m_XT[fidx,3]+=x*x+y*y;
                            m_XT[fidx,4]+=MyMath.pyth(c[ic+(fr*4+2)],c[ic+(fr*4+3)]);
                        }
                    }
                }
                // pt is the record stride returned by the reader, in array elements.
                ic+=pt;
            }
        }

        /// <summary>
        /// Mean crosstalk phasor: the raw sums are divided by count times 65536, the fixed-point
        /// scale of the raw words; with no points the result is a zero phasor.
        /// </summary>
        private PhasePT GetXTalk(int fr)
        {
            double pg=m_XT[fr,2]*65536;
            PhasePT ret=new PhasePT(0,0);
            if(pg != 0)
                ret=new PhasePT(m_XT[fr,0]/pg, m_XT[fr,1]/pg);
            return ret;
        }
        /// <summary>
        /// Logs per frequency the point count, mean crosstalk, spread xtd and mean base. xtd is
        /// E[x²+y²], brought to the same 1/65536 scale, minus the squared mean magnitude, and it is
        /// square-rooted only when positive.
        /// </summary>
        private void PrintXTalk() 
        {
            for(int fr=0; fr<m_Header.NFreq; fr++) {
                double pg=m_XT[fr,2]*65536;
                if(pg == 0) {
                    LogWin.Default.LogMaint.WriteLine("For F{0}: No points", fr);
                    continue;
                }
                double x=m_XT[fr,0]/pg,y=m_XT[fr,1]/pg;
                double xtd=m_XT[fr,3]/pg/65536-(x*x+y*y);
                if(xtd>0) xtd=Math.Sqrt(xtd);
                LogWin.Default.LogMaint.WriteLine("For F{0}: {5:F0} points, XT=({1:F2},{2:F2}), xtd={3:F3}, base={4:F2}",
                    fr,x,y,xtd,m_XT[fr,4]/pg, m_XT[fr,2]);
            }
        }
        /// <summary>
        /// Bit fr is set once the too-large-crosstalk warning for that frequency slot has been
        /// logged, so each slot warns only once per instance.
        /// </summary>
        private int m_highXtalk;
        /// <summary>
        /// Builds one corrector and quick context per frequency from the crosstalk means, then
        /// reads all points. Each point that passes TestAngles is corrected for every frequency and
        /// passed to the processor. The processor can end reading or name a target angle range;
        /// points are then skipped until TestAngles sees that range reached.
        /// </summary>
        private void ProcessWork(out int lastPan)
        {
            lastPan=0;
            int nf=Math.Min(m_Header.NFreq, m_fidx.Length);
            QuickContext[] qctx=new QuickContext[nf];
            CorrectorVD[] cort=new CorrectorVD[nf];
            for(int fr=0; fr<nf; fr++) {
                int fidx=m_fidx[fr];
                PhasePT xtbase=GetXTalk(fidx);
                // A crosstalk mean above the corrector's MaxXTalk is replaced by a zero phasor
                // instead of being applied.
                if(xtbase.Ampl() > m_conf.Corrector(fidx).MaxXTalk) {
                    if((m_highXtalk & (1<<fr)) == 0) {
                        LogWin.Default.LogMaint.WriteLine("Too large XTalk for frequency {1}: {0:F2}", xtbase.Ampl(),
                            m_conf.Corrector(fidx).FIdx);
                        m_highXtalk |= (1<<fr);
                    }
                    xtbase=new PhasePT();
                }
                m_ctxs[fidx].XTalk=xtbase;
                cort[fr]=new CorrectorVD(m_conf.Corrector(fidx),m_ctxs[fidx]);
                qctx[fr]=cort[fr].GetQuickContext(CorrectionOperation.XTalk | CorrectionOperation.OptXTalk |
                    CorrectionOperation.ZPhase
                    | CorrectionOperation.LTemp 
                    | CorrectionOperation.CDistAmpl
                    | CorrectionOperation.CGain
                    | CorrectionOperation.LTempReceiver | CorrectionOperation.LTempBoard 
                    );
            }
            AmpDistPT[] aap=new AmpDistPT[nf];
            int[] c;
            int pt;
            AddTilt atilt=new AddTilt(this._AddTilt);
            // Passing true and the _AddTilt delegate lets the reader report tilt samples while it
            // reads.
            int npt=m_ird.ReadAllPoints(out c, out pt, true, atilt);
            int ic=1;
            for(int ip=0; ip < npt; ip++) {
                // Angle words follow the phase data of all frequencies in the file. A zero in
                // either angle marks a point without position, and that point is skipped.
                int xa=c[ic+(m_Header.NFreq*4)];
                int ya=c[ic+(m_Header.NFreq*4)+2];
                if(xa != 0 && ya != 0) {
                    m_conf.Deflector.ToAngRI(xa,ya,out xa,out ya);
                    bool jump;
                    // TestAngles updates m_LastPointGood and reports whether this point jumped
                    // from the previous one.
                    TestAngles(xa,ya,out jump);
                    if(m_LastPointGood) {
                        lastPan=ya;
                        // maxa ends as the smallest raw amplitude over the frequencies and mina as
                        // the largest; only maxa decides whether the point is used.
                        double maxa=Double.MaxValue, mina=0;
                        for(int fr=0; fr<nf; fr++) {
                            int iic=ic+4*fr;
                            double xamp=MyMath.pyth(c[iic],c[iic+1])/65536;
                            maxa=Math.Min(maxa,xamp);
                            mina=Math.Max(mina,xamp);
                            // Raw phase words are fixed point with 65536 per unit, and the base
                            // magnitude from the second pair is scaled the same way.
                            aap[fr]=cort[fr].QuickCorrect(new PhasePT(c[iic]/65536.0,c[iic+1]/65536.0), 
                                qctx[fr], 
                                MyMath.pyth(c[iic+2],c[iic+3])/65536.0
                                );
                            // Distance is rescaled by 2^32 divided by the corrector's WaveLength,
                            // and the amplitude below is capped at 32000.
                            aap[fr].Dist*=65536.0*65536.0/cort[fr].Data.WaveLength;
                            aap[fr].Amp=Math.Min(aap[fr].Amp,32000);
                        }
                        // A point where any frequency has zero raw amplitude is counted in NErrPts
                        // and is not processed.
                        if(maxa == 0) {
                            NErrPts++;
                            MinErrAmp=Math.Min(MinErrAmp,maxa);
                        } else {
                            bool next;
                            m_Proc.Process(aap,xa,ya,jump,out next);
                            if(m_Proc.IsComplete) { EndProcess();return; };
                            if(!next) {
                                // NextAngle returns the angle selector (0 for the first angle,
                                // otherwise the second) and the from..to range to wait for, or
                                // null to stop.
                                int[] angd=m_Proc.NextAngle(m_LastAngles);
                                if(angd == null) { EndProcess(); return; };
                                m_NextEnc=angd[0];
                                m_NextValFrom=angd[1];
                                m_NextValTo=angd[2];
                                m_LastPointGood=false; // Will wait until we're there
                            }
                        }
                    }
                }
                ic+=pt;
            }
         }
        /// <summary>
        /// Tilt sample callback from the reader; samples with pan 0 are ignored, and pan is
        /// converted to radians at 2^32 units per turn. When temp is nonzero and TiltData.TCorr
        /// exists, a linear temperature model with temp/200 as the temperature is subtracted. In
        /// that model tc[0] is the reference, tc[1] and tc[2] are slope and offset for x, and tc[3]
        /// and tc[4] are the same for y.
        /// </summary>
        private void _AddTilt(int pan, int tx, int ty, int wl, int temp) {
            if(pan == 0) return;
            double tp=temp/200.0;

            double[] hd=new double[4];
            double p=pan/(4294967296.0/(2*Math.PI));

            if(temp != 0) { // if no temp - no temp-dependent compensation
                double[] tc=null;
                if(m_conf.TiltData != null)
                    tc=m_conf.TiltData.TCorr;
                if(tc != null) {
                    // Example: temp 5000 gives tp 25; with tc[0] 20, tc[1] 3 and tc[2] 10, tx
                    // drops by 10+3*5 = 25.
                    tx -= (int)( tc[2]+tc[1]*(tp-tc[0]));
                    ty -= (int)( tc[4]+tc[3]*(tp-tc[0]));
                }
            }
            // The row is 1, cos(p), sin(p), with the tilt as the last element; a zero tilt on an
            // axis is left out of that axis's fit.
            hd[0]=1;
            hd[1]=Math.Cos(p);
            hd[2]=Math.Sin(p);
            if(tx != 0) {
                hd[3]=tx;
                m_TiltX.AddLine(hd,1);
            }
            if(ty != 0) {
                hd[3]=ty;
                m_TiltY.AddLine(hd,1);
            }
            // The last nonzero wl is kept and passed to the tilt setter in DoClose.
            if(wl != 0) m_TiltWL=wl;
        }
        private int[] m_LastAngles;
        /// <summary>
        /// Target selector from NextAngle; -1 means no target, so the first point is accepted at
        /// once.
        /// </summary>
        private int m_NextEnc=-1;
        private int m_NextValFrom;
        private int m_NextValTo;
        /// <summary>
        /// False while waiting for a target range; points are ignored until it turns true.
        /// </summary>
        private bool m_LastPointGood;
        /// <summary>
        /// A point is accepted when the previous one was good or when the selected angle lies in
        /// the target range, and a newly accepted point always reports a jump. The current angles
        /// are stored as the last angles in every case.
        /// </summary>
        private void TestAngles(int ax, int ay, out bool qjmp)
        {
            qjmp=true;
            if(m_LastPointGood == false) {
                if(m_NextEnc < 0 || AngleMath.AngleInside(m_NextEnc==0?ax:ay,m_NextValFrom,m_NextValTo)) {
                    m_LastPointGood=true;
                }
            } else {
                if(m_LastAngles == null) {
                    m_LastAngles=new int[]{ax, ay};
                    m_LastPointGood=true;
                } else {
                    qjmp=CheckJump(ax,ay);
                }
            }
            m_LastAngles[0]=ax;
            m_LastAngles[1]=ay;               
        }
        /// <summary>
        /// A jump is an angle step whose Euclidean length reaches MaxStep, compared squared in
        /// doubles. Example: steps of 1,500,000 on both axes give 4.5e12 ≥ 4e12, so that is a jump.
        /// </summary>
        private bool CheckJump(int ax, int ay)
        {
            double da=m_LastAngles[0]-ax;
            double db=m_LastAngles[1]-ay;
            return da*da+db*db >= MaxStep*MaxStep;
        }
        /// <summary>
        /// Closes the reader, ends the processor and logs statistics when asked. It reports six
        /// tilt coefficients, x then y, only when both fits succeed.
        /// </summary>
        public override void DoClose() 
        {
            if(m_ird != null) {
                m_pointbuf=null;
                m_ird.Close();
            }
            if(m_Proc != null)
                m_Proc.EndProcess();
            if(m_printStat) {
                PrintXTalk();
                if(NErrPts != 0) {
                    LogWin.Default.Log.WriteLine("Points with zero components: {0}, minamp={1}, maxamp={2}", NErrPts, MinErrAmp, MaxErrAmp);
                }
            }
            if(m_TiltRes != null) {
                double[] coeff=new double[3];
                double[] realcoeff=new double[6];
                bool isOk=m_TiltX.GetBest(coeff);
                if(isOk) {
                    for(int i=0; i<3; i++) realcoeff[i]=coeff[i];
                    isOk=m_TiltY.GetBest(coeff);
                    if(isOk) {
                        for(int i=0; i<3; i++) realcoeff[3+i]=coeff[i];
                        m_TiltRes(realcoeff,m_TiltWL);
                    }
                }
            }
        }
        /// <summary>
        /// The processor is dropped after it is aborted, so DoClose no longer calls its EndProcess.
        /// </summary>
        public override void Abort() {
            if(m_Proc != null) {
                m_Proc.Abort();
                m_Proc=null;
            }
        }
    }
}
