/*
 * Starts the program named by pathToTrackerPilot as a child process and turns its exit code into
 * an EWizardResult. RunWizard blocks by polling until the exit handler has run, while
 * RunWizardAsync returns at once and reports through WizardHasFinished on the caller's captured
 * synchronization context. While the wizard runs, PressButton and SetFieldValue drive it through a
 * WCF HTTP endpoint on the local host, and WaitUntilWizardHasStarted polls that endpoint until it
 * answers. All state is static, so each Run call overwrites the wizard name, process, context and
 * exit flag of the previous one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using FileVersionInfo = System.Diagnostics.FileVersionInfo;

namespace TrackerPilot.WizardRemoteControl
{
    public static class WizardRemoteControl
    {
        private const string _RemoteHostName = "localhost";
	    private const string WrcPreconditionsFilename = "WRCPReconditions";
	    private const string WrcDisplayErrorsFilename = "WRCDisplayErrors";
	    /// <summary>
	    /// Folder WRC under the roaming application-data folder. It holds the display-errors file
	    /// written by CreateDisplayErrorsFile and the preconditions file read by GetImpediments.
	    /// </summary>
	    private static readonly string WrcAppdata = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WRC");
        /// <summary>
        /// Name of the internal enum member, for example AT4xx_TwoFaceCheck. Every Run method sets
        /// it before the process starts, and it is inserted into the /wizard argument.
        /// </summary>
        private static string _WizardType;
        /// <summary>
        /// The running child process. It is replaced on each successful start and set back to null
        /// by process_Exited; both wait methods treat null as finished.
        /// </summary>
        private static Process _Process;
        /// <summary>
        /// Context that RaiseWizardHasFinished posts to. RunWizard sets it to null, so the blocking
        /// calls never raise WizardHasFinished.
        /// </summary>
        private static SynchronizationContext _Context;
        private static WizardHasFinishedHandler _WizardHasFinished;
	    /// <summary>
	    /// Set to true by process_Exited after the exit code has been stored in WizardResult. Each
	    /// Run method resets it, and WaitUntilWizardHasFinished polls it.
	    /// </summary>
	    private static bool _ProcessExitCodeReceived = false;

        public delegate void WizardHasFinishedHandler(EWizardResult result);

        #region preparing execution

        /// <summary>
        /// The cast keeps the number but changes the name: ECheckWizardType.AT_TwoFaceCheck (200)
        /// becomes EInternalCheckWizardType.AT4xx_TwoFaceCheck, and that member name is what the
        /// process receives.
        /// </summary>
        internal static EInternalCheckWizardType MapToInternalCheckWizardType(ECheckWizardType w)
        {
            return (EInternalCheckWizardType) w;
        }

        /// <summary>
        /// Same numeric cast as for check wizards, e.g. AT_AdmCompensation (200) maps to
        /// AT4xx_AdmCompensation.
        /// </summary>
        internal static EInternalCompensationWizardType MapToInternalCompensationWizardType(ECompensationWizardType w)
        {
            return (EInternalCompensationWizardType)w;
        }

        #endregion preparing execution

        #region Starting Wizard
	    
	    /// <summary>
	    /// Interims Funktion, TrackerPilot muss ggf. Der Reihenfolge nach aufgerufen werden.
	    /// </summary>
	    /// <param name="pathToTrackerPilot"></param>
	    /// <param name="password"></param>
	    /// <param name="ipAddress"></param>
	    /// <param name="checkWizard"></param>
	    /// <returns></returns>
        public static EWizardResult RunWizard(string pathToTrackerPilot, string password, string ipAddress, ECheckWizardType checkWizard)
	    {
		    // Clear the exit flag first so a flag left over from an earlier run cannot end the
		    // wait early; a null context means no event is posted.
		    _ProcessExitCodeReceived = false;
		    _Context = null;
		    _WizardType = MapToInternalCheckWizardType(checkWizard).ToString();
		    // Create or empty the display-errors file before the process starts; the asynchronous
		    // variants skip this step.
		    CreateDisplayErrorsFile();
		    // If the path does not exist, no process is started and WizardResult is already
		    // PathToTrackerPilotWrong; with _Process null, the wait below returns true at once and
		    // that value is returned.
		    InternalStartWizardAsync(pathToTrackerPilot, password, ipAddress);
		    bool res = false;
		    do
		    {
			    // Waits in 60-second slices and starts another slice each time one times out, so a
			    // long-running wizard never makes this call return early.
			    res = WaitUntilWizardHasFinished(60);
		    } while (res == false);
		    return WizardResult;
	    }

		/// <summary>
		/// Interims Funktion, TrackerPilot muss ggf. Der Reihenfolge nach aufgerufen werden.
		/// </summary>
		/// <param name="pathToTrackerPilot"></param>
		/// <param name="password"></param>
		/// <param name="ipAddress"></param>
		/// <param name="compensationWizard"></param>
		/// <returns></returns>
	    public static EWizardResult RunWizard(string pathToTrackerPilot, string password, string ipAddress, ECompensationWizardType compensationWizard)
	    {
			// Same blocking sequence as the check-wizard overload; only the enum mapped to the
			// wizard name differs.
			_ProcessExitCodeReceived = false;
		    _Context = null;
		    _WizardType = MapToInternalCompensationWizardType(compensationWizard).ToString();
		    CreateDisplayErrorsFile();
		    InternalStartWizardAsync(pathToTrackerPilot, password, ipAddress);
		    bool res = false;
		    do
		    {
			    res = WaitUntilWizardHasFinished(60);
		    } while (res == false);
		    return WizardResult;
	    }

		public static void RunWizardAsync(string pathToTrackerPilot, string password, string ipAddress, ECheckWizardType checkWizard)
        {
			_ProcessExitCodeReceived = false;
			// Captures the caller's synchronization context, or a default one when the caller has
			// none, so WizardHasFinished handlers run there later; this method returns right after
			// starting the process.
			_Context = AsyncOperationManager.SynchronizationContext;
            _WizardType = MapToInternalCheckWizardType(checkWizard).ToString();
            InternalStartWizardAsync(pathToTrackerPilot, password, ipAddress);
        }

        public static void RunWizardAsync(string pathToTrackerPilot, string password, string ipAddress, ECompensationWizardType compensationWizard)
        {
            _ProcessExitCodeReceived = false;
            _Context = AsyncOperationManager.SynchronizationContext;
            _WizardType = MapToInternalCompensationWizardType(compensationWizard).ToString();
            InternalStartWizardAsync(pathToTrackerPilot, password, ipAddress);
        }

        /// <summary>
        /// Set to PathToTrackerPilotWrong when the path check fails, otherwise to the process exit
        /// code cast by process_Exited; until one of these happens it keeps the previous run's
        /// value.
        /// </summary>
        public static EWizardResult WizardResult { get; private set; }

        /// <summary>
        /// Returns true when no process is tracked or it has already exited. Otherwise it sleeps
        /// one second at a time until process_Exited sets the flag, or returns false once the
        /// elapsed time exceeds timeOutInSeconds; with 60, that is after about 61 one-second
        /// sleeps.
        /// </summary>
        public static bool WaitUntilWizardHasFinished(uint timeOutInSeconds)
        {
            DateTime startTime = DateTime.Now;
            if (_Process == null)
            {
                return true;
            }
            if (_Process.HasExited)
            {
                return true;
            }
            do
            {
                Thread.Sleep(TimeSpan.FromSeconds(1));
                // verstrichene zeit überprüfen
                if ((DateTime.Now - startTime).TotalSeconds > timeOutInSeconds)
                {
                    return false;
                }
			} while (_ProcessExitCodeReceived == false);
		    return true;
        }

	    /// <summary>
	    /// Creates the WRC folder if needed, then creates or truncates an empty display-errors
	    /// file. Any exception is caught and ignored, so callers never see a failure.
	    /// </summary>
	    private static void CreateDisplayErrorsFile()
	    {
		    try
		    {
			    if (!Directory.Exists(WrcAppdata))
			    {
				    try
				    {
					    Directory.CreateDirectory(WrcAppdata);
				    }
				    catch (Exception ex)
				    {
				    }
			    }
			    FileStream sw = File.Create(Path.Combine(WrcAppdata, WrcDisplayErrorsFilename));
			    sw.Close();
		    }
		    catch (Exception ex)
		    {
			    
		    }
	    }

	    public static int[] GetImpediments()
	    {
		    if (!Directory.Exists(WrcAppdata))
		    {
			    try
			    {
				    Directory.CreateDirectory(WrcAppdata);
			    }
			    catch (Exception ex)
			    {
			    }
		    }
		    TextReader reader = null;
		    List<int> impediments = new List<int>();
		    try
		    {
			    reader = new StreamReader(Path.Combine(WrcAppdata, WrcPreconditionsFilename));
			    string line;
			    while ((line = reader.ReadLine()) != null && !string.IsNullOrEmpty(line))
			    {
				    try
				    {
					    impediments.Add(int.Parse(line));
				    }
				    catch (Exception ex)
				    {
				    }
			    } 
		    }
		    catch (Exception ex)
		    {
		    }
		    // The reader stays null when opening the file failed, so only a file that was actually
		    // opened is closed.
		    if (reader != null)
		    {
			    reader.Close();
		    }
		    return impediments.ToArray();
	    }

	    #endregion Starting Wizard

        #region remote control
		/// <summary>
		/// Wartet bis der internen TrackerPilot Server bereit ist.
		/// </summary>
		/// <param name="timeOutInSeconds"></param>
		/// <returns></returns>
        public static bool WaitUntilWizardHasStarted(uint timeOutInSeconds)
        {
            // If the endpoint already answers, waits two more seconds and returns true. Otherwise
            // it polls every two seconds and returns false on timeout, or when the tracked process
            // is null or has exited.
            DateTime startTime = DateTime.Now;
            if (WizardRemoteControlWebServiceIsReady())
            {
                Thread.Sleep(TimeSpan.FromSeconds(2));
                return true;
            }
            do
            {
                Thread.Sleep(TimeSpan.FromSeconds(2));
                if ((DateTime.Now - startTime).TotalSeconds > timeOutInSeconds)
                {
                    return false;
                }
                if (_Process == null)
                {
                    return false;
                }
                if (_Process.HasExited)
                {
                    return false;
                }
            } while (WizardRemoteControlWebServiceIsReady() == false);
            return true;
        }
		/// <summary>
		/// Fragt den WebService des internen TrackerPilot Servers auf die Verfügbarkeit des weiteren remote control Events an.
		/// </summary>
		/// <param name="buttonName"></param>
		/// <exception cref="Exception">If server is not ready or button name is not known</exception>
        public static void PressButton(string buttonName)
        {
			// Each call builds a new channel factory, sends one request and closes the factory in
			// finally. A CommunicationException from the call is swallowed; other exceptions reach
			// the caller.
			var factory = CreateFactory(_RemoteHostName);
            var proxy = factory.CreateChannel();
            try
            {
                proxy.PressButton(buttonName);
            }
            catch (CommunicationException ex)
            {
            }
            finally
            {
                factory.Close();
            }
        }
		/// <summary>
		/// Fragt den WebService des internen TrackerPilot Servers auf die Verfügbarkeit des weiteren remote control Events an.
		/// </summary>
		/// <param name="fieldName"></param>
		/// <param name="fieldValue"></param>
		/// <exception cref="Exception">If server is not ready or fieldName is not known or fieldValue is not supported</exception>
        public static void SetFieldValue(string fieldName, string fieldValue)
        {
			// Unlike PressButton, nothing is caught here, so any failure of the call propagates
			// after the factory is closed.
			var factory = CreateFactory(_RemoteHostName);
            var proxy = factory.CreateChannel();
            try
            {
                proxy.SetFieldValue(fieldName, fieldValue);
            }
            finally
            {
                factory.Close();
            }
        }
		/// <summary>
		/// Wird aufgerufen, wenn der interne TrackerPilot Wizard Server beendet wurde.
		/// </summary>
        public static event WizardHasFinishedHandler WizardHasFinished
        {
            // Lock-free subscribe: combine the handler with the observed delegate and store the
            // result only if the field still holds that delegate. If another thread changed it in
            // between, CompareExchange returns the newer value and the loop retries with it, so no
            // concurrent subscription is lost.
            add
            {
                WizardHasFinishedHandler previous = _WizardHasFinished;
                WizardHasFinishedHandler current;
                do
                {
                    current = previous;
                    WizardHasFinishedHandler updated = (WizardHasFinishedHandler)Delegate.Combine(current, value);
                    previous = System.Threading.Interlocked.CompareExchange(ref _WizardHasFinished, updated, current);
                }
                while (previous != current);
            }
            // Same compare-and-swap loop using Delegate.Remove; removing a handler that was never
            // added leaves the list unchanged.
            remove
            {
                WizardHasFinishedHandler previous = _WizardHasFinished;
                WizardHasFinishedHandler current;
                do
                {
                    current = previous;
                    WizardHasFinishedHandler updated = (WizardHasFinishedHandler)Delegate.Remove(current, value);
                    previous = System.Threading.Interlocked.CompareExchange(ref _WizardHasFinished, updated, current);
                }
                while (previous != current);
            }
        }

        private static void InternalStartWizardAsync(string pathToTrackerPilot, string password, string ipAddress)
        {

	        ProcessStartInfo processStartInfo = null;
			// check if pathToTrackerPilot is valid
			if (File.Exists(pathToTrackerPilot) == false)
			{
				// A missing file ends the start here: _Process keeps its previous value and no
				// Exited event follows.
				WizardResult = EWizardResult.PathToTrackerPilotWrong;
				return;
			}
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(pathToTrackerPilot);
            // File versions 1.0 to 1.3 get no /password argument; every other version, including
            // other major versions, gets it. E.g. version 1.3 gives /wizard=AT4xx_TipCheck
            // /ip=..., while 1.4 or 2.0 also append /password=....
            if (versionInfo.FileMajorPart == 1 && versionInfo.FileMinorPart < 4)
            {
                //V1.3 Unterstuetzung
                processStartInfo = new ProcessStartInfo()
                                       {
                                           FileName = pathToTrackerPilot,
                                           Arguments = "/wizard=" + _WizardType + " /ip=" + ipAddress,
                                           CreateNoWindow = false,
                                           UseShellExecute = false,
                                       };
            }
            else
            {
                processStartInfo = new ProcessStartInfo()
                {
                    FileName = pathToTrackerPilot,
                    Arguments = "/wizard=" + _WizardType + " /ip=" + ipAddress + " /password=" + password,
                    CreateNoWindow = false,
                    UseShellExecute = false,
                };

            }
            // Exited is raised only when EnableRaisingEvents is set, and that event is what
            // updates WizardResult and the exit flag after a start.
            _Process = new Process()
			               {
			                   StartInfo = processStartInfo,
			                   EnableRaisingEvents = true,
			               };
			_Process.Exited += process_Exited;

			// Start does not wait for the process; completion is observed only through
			// process_Exited.
			_Process.Start();
        }

        private static void process_Exited(object sender, EventArgs e)
        {
            if (_Process != null)
            {
                // The exit code becomes the result directly: 5 gives MeasurementsOutOfTolerance
                // and 6 gives CancelledByUser, while a code outside 0–8 becomes an unnamed enum
                // value.
                WizardResult = (EWizardResult)_Process.ExitCode;
                RaiseWizardHasFinished(WizardResult);
				// Detach and clear the process after raising the event, so later waits see no
				// tracked process and return true.
				_Process.Exited -= process_Exited;
				_Process = null;
            }
	        // Set after WizardResult is stored; this flag is what ends the polling loop in
	        // WaitUntilWizardHasFinished.
	        _ProcessExitCodeReceived = true;
		}

        private static void RaiseWizardHasFinished(EWizardResult result)
        {
            // Only asynchronous runs have a context, so blocking runs raise nothing. Post queues
            // the call, and the subscriber list is read when the posted delegate runs, not when
            // the process exits.
            if (_Context != null)
            {
                _Context.Post(delegate
                    {
                        if (_WizardHasFinished != null)
                        {
                            _WizardHasFinished(result);
                        }
                    },
                      // ReSharper disable RedundantArgumentName
                              state: null);
                       // ReSharper restore RedundantArgumentName

            }
        }

        private static bool WizardRemoteControlWebServiceIsReady()
        {
            try
            {
				// Any exception while building the channel or calling GetVersion counts as not
				// ready; the returned value is ignored, and only a completed round trip counts.
				var factory = CreateFactory(_RemoteHostName);
                var proxy = factory.CreateChannel();
                // true wird naturgemaess nicht zurueck geliefert
                proxy.GetVersion();
                factory.Close();
            }
            catch
            {
                return false;
            }
            return true;
        }

        private static ChannelFactory<Contracts.IWizardRemoteControl> CreateFactory(string host)
        {
            // Every call builds a new factory for the fixed port and path on the given host, using
            // WSHttpBinding with SecurityMode.None and no reliable session; the caller creates the
            // channel and closes the factory.
            string wizardUrl = "http://" + host + ":22334/TrackerPilot/WizardRemoteControl";
            var securityMode = SecurityMode.None;
            bool reliableSessionEnabled = false;
            var factory = new ChannelFactory<Contracts.IWizardRemoteControl>(
                new WSHttpBinding(securityMode, reliableSessionEnabled),
                new EndpointAddress(wizardUrl));

            return factory;
        }

        #endregion remote control
    }
}
