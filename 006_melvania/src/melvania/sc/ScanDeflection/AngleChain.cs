/*
 * Builds and runs a streaming chain that reads scan data and ends it in a data file, a compressed
 * recording or a plain terminator. The data comes live from the communication module or, when
 * FromFile is set, from that file. Run opens the optional ScanWriterN, calls Build, resets the
 * crossing state and runs the chain synchronously, then closes the writer. Unless Motor is set,
 * target-angle crossings are detected in one of two ways: by an AngleFilter on the chain, or in
 * Pass mode by OnAngle receiving encoder counts from AngleInformer. Both paths end in
 * OnTargetAngle, which forwards to the notification object.
 */
using System;
using melvania.sc.Deflection;
using melvania.sc.ScanStreaming;
using melvania.sc.ScanLib;
using melvania.sc.HWCore;
using melvania.sc.MelraVex;
using Gen = melvania.lib.Gen;

namespace melvania.sc.ScanDeflection
{
    public class AngleChain
    {
        /// From file (optional)
        public string FromFile;
        public string ToFile;
        public string DatFile;
        public string C3dFile;
        public bool Mirror = true;
        public bool AnglesOnly;

        public bool Pass;
        public bool Motor;

        protected IAngleNotification ian;

        public AngleChain(IAngleNotification ian)
        {
            this.ian = ian;
        }
        public AngleChain() : this(null) { }

        private melvania.sc.MelraVex.ScanWriterN w;
        /// <summary>
        /// Any exception is logged and makes the result null. A live helper is created only when
        /// FromFile is null. AnglesOnly needs the digital module to be an IMCBspModule and
        /// otherwise throws, which also ends with null.
        /// </summary>
        public ChainSegment Build(ulong len, double target)
        {
            ChainSegment rs = null;
            Gen.Env.WriteLine("Build angle chain");
            try
            {
                FBADCChainBuilder adc = ModuleManager.Instance.Fblocks[FBRole.ADC] as FBADCChainBuilder;
                IFilterBuilder bd = adc;
                OperationModeManager om = OperationModeManager.Instance;
                StreamScanHelper helper = null;
                if (FromFile == null)
                {
                    if (AnglesOnly)
                    {
                        ICommunicationModule cm = ModuleManager.Instance.GetCommunicationModule().m_digital;
                        IMCBspModule cm1 = cm as IMCBspModule;
                        if (cm1 == null)
                            throw new System.ApplicationException("MF communication module required");
                        helper = new AnglesHelper(cm1, om.GetEncoderData());
                    }
                    else
                    {
                        helper = om.SetFreqPass(om.GetFreq());
                    }
                }

                ScanChainBase baseChain = bd.ScanExtractStopChain(FromFile, ToFile, len, helper);
                if (!Motor)
                {
                    if (!Pass)
                    {
                        AngleFilter af = new AngleFilter(baseChain, om.GetEncoderData(), Mirror);
                        af.TargetAngle = target;
                        af.TargetAngleCrossed = OnTargetAngle;
                    }
                    else
                    {
                        // Pass mode stores the target and the encoder's counts per turn for
                        // OnAngle. It hooks OnAngle to the mirror or the pan angle event of
                        // AngleInformer, as Mirror selects.
                        Target = target;
                        if (Mirror)
                        {
                            Circle = om.GetEncoderData().EncMirror;
                            AngleInformer.Instance().OnMirrorAngle = OnAngle;
                        }
                        else
                        {
                            Circle = om.GetEncoderData().EncPan;
                            AngleInformer.Instance().OnPanAngle = OnAngle;
                        }
                    }
                }
                ScanRecordParams p = new ScanRecordParams
                {
                    rFile = w != null ? w.recfile : null,
                    rType = RecType.R_WorkMFC,
                    bComp = true,
                    len = len
                };
                // The terminating segment is chosen in this order: DatFile first, then the
                // compressed recording when Run opened a writer, else a terminator.
                if (DatFile != null)
                {
                    rs = new StreamWriteSegment(baseChain, DatFile);
                }
                else if (w != null)
                {
                    rs = bd.CompressAndSaveSegment(baseChain, p, new MelraVex.SLSupport.Updater());
                }
                else
                {
                    rs = new StreamTerminatorSegment(baseChain);
                }
            }
            catch (Exception exc)
            {
                Gen.LogWin.TraceError(exc);
            }

            return rs;
        }

        public void OnTargetAngle()
        {
            Gen.Env.WriteLine("Target angle crossed");
            // Nothing is forwarded when there is no receiver or when its NotificationAngle is
            // negative.
            if (ian == null)
                return;

            if (ian.NotificationAngle < 0)
                return;

            ian.OnAngle();
            Gen.Env.WriteLine("Target angle cross processed");
        }

        public double Target;
        public int Circle;
        /// <summary>
        /// ncross counts detected crossings. prevdiff holds the previous signed distance to Target;
        /// its start value 400 lies outside the ±90 window, so the first sample after Reset never
        /// counts.
        /// </summary>
        public int ncross;
        public double prevdiff = 400;

        public void Reset()
        {
            ncross = 0;
            prevdiff = 400;
        }

        /// <summary>
        /// Converts the count to degrees (Circle 4096, c 1024 gives 90) and wraps the distance to
        /// Target into (-180, 180]. A crossing is counted when the previous and current distances
        /// both lie in (-90, 90] and differ in sign or one is zero; the window stops the far-side
        /// jump from +180 to -180 from counting. Example: Target 10, readings 9 then 11 give -1
        /// then 1, product -1, so one crossing. Always returns true.
        /// </summary>
        public bool OnAngle(int c, int time)
        {
            double a = (c * 360.0) / Circle;
            double df = a - Target;
            if (df > 180)
                df -= 360;
            else if (df <= -180)
                df += 360;

            if (df <= 90 && df > -90 && prevdiff <= 90 && prevdiff > -90 && df * prevdiff <= 0)
            {
                ++ncross;
                OnTargetAngle();
            }
            prevdiff = df;
            return true;
        }
        public void Run(ulong len)
        {
            // Without a receiver the target passed on is -1.
            Run(len, ian == null ? -1 : ian.NotificationAngle);
        }

        public void Run(ulong len, double target)
        {
            // The writer is opened only when no DatFile is given, because Build then uses the
            // writer's record file for the compressed segment.
            if (DatFile == null && C3dFile != null)
                w = new ScanWriterN(C3dFile);
            else
                w = null;
            try
            {
                ChainSegment sg = Build(len, target);
                // Reset runs after Build has hooked OnAngle and before any data flows, so each run
                // starts with no crossings.
                Reset();
                sg.RunSync();
            }
            finally
            {
                // The writer is closed and cleared even when building or running throws.
                if (w != null)
                    w.Close();
                w = null;

            }
        }

    }
}
