/*
 * Event-argument types for a scanning instrument's notifications, each derived from EventArgs.
 * Classes with a payload keep it in a public field set once by the constructor: connection state,
 * hardware-init success, a progress count, a zero-mark index, parking success and a pan position.
 * The payload-free classes carry their meaning through their type alone.
 */
using System;
using BsStructScanApi;

namespace BsEvScanApi
{
    public class EVInstrumentConnectedArgs: EventArgs
    {
        public bool bConnected;
        public EVInstrumentConnectedArgs(bool _bConnected)
        {
            bConnected = _bConnected;
        }
    }

    public class EVMovementStartArgs : EventArgs
    {
    }

    public class EVMovementStopArgs : EventArgs
    {
    }

    public class EVScanStartedArgs : EventArgs
    {
    }

    public class EVHWInitedArgs : EventArgs
    {
        public bool bOk;
        public EVHWInitedArgs(bool _bOk)
        {
            bOk = _bOk;
        }
    }

    public class EVHWInitArgs : EventArgs
    {
    }

    public class EVScanFinishedArgs : EventArgs
    {
    }

    public class EVScanInterruptedArgs : EventArgs
    {
    }

    public class EVScanProgressArgs : EventArgs
    {
        /// <summary>
        /// Stored exactly as given; nothing here checks its range.
        /// </summary>
        public int Done;
        public EVScanProgressArgs(int _d)
        {
            Done = _d;
        }
    }

    public class EVZeroMarkFoundArgs : EventArgs
    {
        public double Idx;
        public EVZeroMarkFoundArgs(double _d)
        {
            Idx = _d;
        }
    }

    public class EVParkingCompleteArgs : EventArgs
    {
        public bool bOk;
        public EVParkingCompleteArgs(bool _bOk)
        {
            bOk = _bOk;
        }

    }

    public class EVPanMovedArgs : EventArgs
    {
        public double Pos;
        public EVPanMovedArgs(double _d)
        {
            Pos = _d;
        }
    }

}
