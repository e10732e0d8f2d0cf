/*
 * Wraps an existing filter chain so that a scan-specific segment can add its own analysis filter.
 * Running, stopping, statistics and filter registration are all delegated to the head chain.
 * RunAsync builds the components and starts the head. RunSync does the same, waits for completion
 * and then stops the head. The two subclasses override BuildChainComponents to build the head
 * first and then create an analysis filter bound to the segment and to a record stream processor.
 */
using melvania.lib.Streaming;
using melvania.lib.HWEnv;
using System.IO;
using System.Threading;
using System;
using melvania.lib.StreamFormats;

namespace melvania.sc.ScanStreaming
{
    public abstract class ChainSegment : IFilterChain
    {
        #region ====== Parameters =================================

        /// <summary>
        /// Every IFilterChain member of this class forwards to this chain, so the segment shares
        /// its stop event, filters and run state.
        /// </summary>
        protected IFilterChain m_HeadChain;
        public System.Threading.ManualResetEvent StopEvent
        {
            get
            {
                return m_HeadChain.StopEvent;
            }
        }

        /// <summary>
        /// RunSync checks this flag before running, and BuildChainComponents sets it to true.
        /// </summary>
        private bool m_BuildDone = true;
        public IFilterChain HeadChain
        {
            get
            {
                return m_HeadChain;
            }
        }
        #endregion
        #region ====== Methods ====================================

        protected ChainSegment(IFilterChain _head)
        {
            m_HeadChain = _head;

        }

        public void Cancel()
        {

            m_HeadChain.Cancel();
        }

        /// <summary>
        /// Blocking run that returns at once in emulation mode. Otherwise any exception from
        /// building, starting or waiting is written as a diagnostic message instead of propagating,
        /// and the head chain is stopped afterwards.
        /// </summary>
        public void RunSync()
        {
            if (HWDebugging.EmulationMode) return;
            if (!m_BuildDone) throw new ApplicationException("Attempt to run the chain before BuildChainComponents is complete");

            try
            {
                RunAsync();

                SyncWaitComplete();
            }
            catch (Exception e)
            {
                HWDebugging.DiagnosticMessage(e.ToString());
            }
            finally
            {
                Stop();                 
            }
        }

        public void SyncWaitComplete()
        {
            m_HeadChain.SyncWaitComplete();
        }

        public bool AddFilter(string name, melvania.lib.Streaming.BaseFilter filter)
        {
            return m_HeadChain.AddFilter(name, filter);
        }

        /// <summary>
        /// Components are built before Start, so an override of BuildChainComponents must finish
        /// its setup before data flows. A failure in Start is logged and the chain is stopped,
        /// while an exception from building propagates to the caller.
        /// </summary>
        public void RunAsync()
        {
            BuildChainComponents();

            try
            {
                m_HeadChain.Start();
            }
            catch (Exception e)
            {
                HWDebugging.DiagnosticMessage(e.ToString());

                Stop();
            }
        }

        public void Stop()
        {
            m_HeadChain.Stop();
        }

        public void Start()
        {
            m_HeadChain.Start();
        }

        public virtual void PrintStatistics(TextWriter _log)
        {
            m_HeadChain.PrintStatistics(_log);
        }

        public virtual void PrepareForScan()
        {
        }


        /// <summary>
        /// Overrides call this first, so the head chain's components exist before the segment
        /// creates its own filter.
        /// </summary>
        public virtual void BuildChainComponents()
        {
            m_BuildDone = true;
            m_HeadChain.BuildChainComponents();

        }

        #endregion
    }

    /// <summary>
    /// Segment whose analysis filter is driven by a ConvRecordsProcessor created in the
    /// constructor.
    /// </summary>
    public class ConvolutionAnalyzeSegmentC5 : ChainSegment
    {
        #region ====== Methods ====================================
        public IStructuredStreamProcessorBY m_StreamProcessor;

        public ConvolutionAnalyzeSegmentC5(IFilterChain _head) :
            base(_head)
        {
            m_StreamProcessor = new ConvRecordsProcessor();
        }

        /// <summary>
        /// Builds the head first, then creates a TestRecordAnalysisFilter bound to this segment and
        /// to the processor.
        /// </summary>
        public override void BuildChainComponents()
        {
            base.BuildChainComponents();

            //Analyze
            HardwareTests.TestRecordAnalysisFilter _analyze = new HardwareTests.TestRecordAnalysisFilter(this, m_StreamProcessor);
        }

        #endregion
    }


    /// <summary>
    /// Same structure as ConvolutionAnalyzeSegmentC5, but analysis is driven by an
    /// ADCConvBufferProcessor.
    /// </summary>
    public class MultipleConvolutionSegmentC5 : ChainSegment
    {
        #region ====== Methods ====================================

        public IStructuredStreamProcessorBY m_StreamProcessor;

        public MultipleConvolutionSegmentC5(IFilterChain _head) :
            base(_head)
        {
            m_StreamProcessor = new ADCConvBufferProcessor();
        }

        public override void BuildChainComponents()
        {
            base.BuildChainComponents();

            //Analyze
            HardwareTests.TestRecordAnalysisFilter _analyze = new HardwareTests.TestRecordAnalysisFilter(this, m_StreamProcessor);
        }

        #endregion
    }
}
