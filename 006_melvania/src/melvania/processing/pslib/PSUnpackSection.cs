/*
 * Picks a section decoder from the format number tag/100 (8, 11 or 12) and keeps it until a
 * section of another format arrives. It hands the decoder the stored read parameters, and it
 * decodes each section into the caller's SectData, creating one if none is given.
 */
using System;

namespace melvania.processing.pslib
{
    //** abstract class for reading section of different type */
    abstract class PSReadSect
    {
        abstract internal void Unpack(byte[] _pts, int _len, SectData _data, bool _checkAngles);
        abstract internal void SetReadParams(int _vstep, int _apan, int _amirr, int _lFr);
    }
    //
    //** class to read section, factory makes argument of type Read_Section
    class PSUnpackSection
    {
        int m_fmt;
        PSReadSect m_reader;
        int m_lFr;
        /// <summary>
        /// m_vstep has this default until SetReadParams is called.
        /// </summary>
        int m_vstep = 397682, m_apan, m_amirr;
        /// <summary>
        /// An existing reader does not see these values until the format changes, so this should
        /// precede the first Unpack.
        /// </summary>
        internal void SetReadParams(int _vstep, int _apan, int _amirr, int _lfr) {
            m_vstep = _vstep; m_apan = _apan; m_amirr = _amirr;
            m_lFr = _lfr;
        }
        internal SectData Unpack(SectData m_sd, int _tag, int _len, byte[] _buf) {
            if(m_sd == null) m_sd = new SectData();
            int fmt = _tag / 100;
            // E.g. tag 1234 gives fmt 12 and a PSReadSectV12; later format-12 tags reuse it.
            if(m_reader == null || m_fmt != fmt) {
                switch(fmt) {
                    case 8:
                        m_reader = new PSReadSectV8();
                        break;
                    case 11:
                        m_reader = new PSReadSectV11();
                        break;
                    case 12:
                        m_reader = new PSReadSectV12();
                        break;
                    default:
                        throw new Exception("Unsupported section format: " + fmt);
                }
                m_reader.SetReadParams(m_vstep,m_apan,m_amirr, m_lFr);
                m_fmt = fmt;
            }
            // Angle checking is requested only for type-4 sections (last tag digit 4).
            m_reader.Unpack(_buf, _len, m_sd, (_tag % 10) == 4);
            return m_sd;
        }
        public PSReadSect Reader {
            get { return m_reader; }
        }
    }
}
