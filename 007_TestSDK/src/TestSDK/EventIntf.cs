/*
 * Callback signatures: init, scan and process completion pass a success flag, while scan and
 * process progress pass percent done.
 */
namespace TestSDK
{
    /** 
     *  Event Handler delegates 
     */
    public delegate void InitDoneHandler(bool success);
    public delegate void ScanProgressHandler(int pctDone);
    public delegate void ScanDoneHandler(bool success);
    public delegate void ProcessProgressHandler(int pctDone);
    public delegate void ProcessDoneHandler(bool success);
}
