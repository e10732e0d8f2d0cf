/*
 * Groups ten events, each typed by a delegate from BsEvScanApi, so one object can expose all of
 * the scanner's notifications for subscribers to attach handlers to.
 */
namespace IBsScanApi
{
	public interface IScannerEvents
	{
		event BsEvScanApi.EVInstrumentConnected OnInstrumentConnected;
		event BsEvScanApi.EVScanStarted OnScanStarted;
		event BsEvScanApi.EVScanFinished OnScanFinished;
		event BsEvScanApi.EVScanProgress OnScanProgress;
		event BsEvScanApi.EVScanInterrupted OnScanInterrupted;
		event BsEvScanApi.EVHWInit OnHWInit;
		event BsEvScanApi.EVHWInited OnHWInited;
		event BsEvScanApi.EVZeroMarkFound OnZeroMarkFound;
		event BsEvScanApi.EVPanMoved OnPanMoved;
		event BsEvScanApi.EVParkingComplete OnParkingComplete;
	}
}
