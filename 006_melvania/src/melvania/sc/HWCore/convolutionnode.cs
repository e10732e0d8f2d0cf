using System;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// Convolution node is represented by 2 tables (sin and cos) 
    /// </summary>
    public class ConvolutionNode
    {
        public const int cMaxConvolutionNodes = 4;

        protected uint m_WP;    //  Window length
        protected uint m_WW;    //  Number of periods 
        public bool m_loaded;
        public ConvolutionTable Sin;
        public ConvolutionTable Cos;
        public uint m_CNVID;
        public uint m_ChannelA;
        public uint m_ChannelB;

        public uint NPeriods { get { return m_WW; } }
        public uint WindowLength { get { return m_WP; } }

        /// <summary>
        /// Defaults to a 1024-entry table and a shift of 2.
        /// </summary>
        public ConvolutionNode(uint _id, uint _cha, uint _chb, uint _wp, uint _ww) 
            : this(_id, _cha, _chb, _wp, _ww, 1024, 2)
        {
        }

        //  maximum table size
        protected uint m_maxSize = 1024;
        public ushort cShift = 2;
        /// <summary>
        /// Create node with specific sine and cosine tables
        /// </summary>
        /// <param name="_cha">Channel A</param>
        /// <param name="_chb">Channel B</param>
        /// <param name="_wp">Window period</param>
        /// <param name="_ww">Window width (number of full cycles)</param>
        public ConvolutionNode(uint _id, uint _cha, uint _chb,
            uint _wp, uint _ww, uint _maxSize, int _cshift)
        {
            //  Check module range (0..3)
            if (_id < 0 || _id > 3)
                throw new ApplicationException(
                    string.Format("*** ConvolutionHelper: Bad Convolution Module ID: {0}", _id));

            m_CNVID = _id;
            m_ChannelA = _cha;
            m_ChannelB = _chb;
            m_WW = _ww;
            m_WP = _wp;
            m_maxSize = _maxSize;
            cShift = (ushort)_cshift;
            //  Calculate convolution multipliers
            int tableScale = (int)((640000 << cShift) / _wp);
            // Capped at 32000 so short windows cannot push samples past the int16 range.
            tableScale = Math.Min(tableScale, 32000);

            Sin = new ConvolutionSin(m_WP, m_WW, tableScale, m_maxSize);
            Cos = new ConvolutionCos(m_WP, m_WW, tableScale, m_maxSize);
        }
        
        /// <summary>
        /// Leaves both tables null and all sizes at their defaults.
        /// </summary>
        public ConvolutionNode()
        {
        }

        public int Length { get { return (int)m_maxSize; } }

    }
}
