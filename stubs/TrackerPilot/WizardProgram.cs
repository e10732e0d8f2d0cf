// Stand-in for the external wizard program that WizardRemoteControl starts: it hosts the remote-control
// service, shows what it receives and ends with an EWizardResult exit code when a button ends the wizard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using TrackerPilot.WizardRemoteControl;
using TrackerPilot.WizardRemoteControl.Contracts;

namespace TrackerPilot
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class WizardProgram : IWizardRemoteControl
    {
        private static readonly ManualResetEvent Finished = new ManualResetEvent(false);
        private static EWizardResult _Result = EWizardResult.Passed;

        public static int Main(string[] args)
        {
            Show("started: " + string.Join(" ", args));
            Dictionary<string, string> options = args.Where(a => a.StartsWith("/") && a.Contains("="))
                .ToDictionary(a => a.Substring(1, a.IndexOf('=') - 1), a => a.Substring(a.IndexOf('=') + 1));
            if (!options.ContainsKey("wizard") || !options.ContainsKey("ip"))
            {
                return (int)EWizardResult.ParameterPassingError;
            }
            // The wizard publishes its blocking preconditions where WizardRemoteControl.GetImpediments reads them.
            string impedimentsFile = Environment.GetEnvironmentVariable("WIZARD_IMPEDIMENTS");
            if (!string.IsNullOrEmpty(impedimentsFile) && File.Exists(impedimentsFile))
            {
                string wrc = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WRC");
                Directory.CreateDirectory(wrc);
                File.Copy(impedimentsFile, Path.Combine(wrc, "WRCPReconditions"), true);
                return (int)EWizardResult.ImpedimentBlocking;
            }
            var host = new ServiceHost(new WizardProgram());
            host.AddServiceEndpoint(typeof(IWizardRemoteControl), new WSHttpBinding(SecurityMode.None, false),
                "http://localhost:22334/TrackerPilot/WizardRemoteControl");
            host.Open();
            Show("wizard " + options["wizard"] + " ready");
            Finished.WaitOne();
            // Gives the reply to the last button press time to leave before the service closes.
            Thread.Sleep(500);
            host.Close();
            Show("finished: " + _Result);
            return (int)_Result;
        }

        public string GetVersion()
        {
            return typeof(WizardProgram).Assembly.GetName().Version.ToString();
        }

        public void PressButton(string buttonName)
        {
            Show("button pressed: " + buttonName);
            switch (buttonName)
            {
                case "Finish":
                    _Result = EWizardResult.Passed;
                    Finished.Set();
                    break;
                case "Cancel":
                    _Result = EWizardResult.CancelledByUser;
                    Finished.Set();
                    break;
            }
        }

        public void SetFieldValue(string fieldName, string fieldValue)
        {
            Show("field " + fieldName + " = " + fieldValue);
        }

        /// <summary>
        /// Writes to the console and appends to the log beside the program, so a caller can read what it received.
        /// </summary>
        private static void Show(string line)
        {
            Console.WriteLine("[wizard] " + line);
            File.AppendAllText(Path.ChangeExtension(typeof(WizardProgram).Assembly.Location, ".log"), line + Environment.NewLine);
        }
    }
}
