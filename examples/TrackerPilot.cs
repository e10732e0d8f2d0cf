/*
 * Drives an external wizard program through the static WizardRemoteControl API and prints what
 * each call returns. Run first tries a path that does not exist. It then runs two wizards that
 * block, each ended by a helper thread from PressWhenStarted that presses a button once the wizard
 * has started. Next it starts one wizard in the background, sets a field, presses Finish from this
 * thread, and waits on both the polling call and the WizardHasFinished event. An optional
 * impediments file reaches one last run through an environment variable.
 */
using System;
using System.IO;
using System.Threading;
using TrackerPilot.WizardRemoteControl;

namespace Examples
{
    /// <summary>
    /// <c>Examples trackerpilot &lt;path-to-wizard&gt; &lt;password&gt; [impediments-file]</c>: runs the wizard program's jobs
    /// through WizardRemoteControl; the host's part is pressing the wizard's buttons.
    /// </summary>
    public static class TrackerPilotExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Examples trackerpilot <path-to-wizard> <password> [impediments-file]");
                return 2;
            }
            string path = Path.GetFullPath(args[0]), password = args[1];
            const string ip = "127.0.0.1";

            // Job 1: blocking runs, ended by the host pressing a button once the wizard is up.
            Console.WriteLine("RunWizard(missing path): " + WizardRemoteControl.RunWizard(path + ".missing", password, ip, ECheckWizardType.AT_AngleCheck));
            // Must come before the blocking RunWizard call, because that call holds this thread
            // until the wizard ends and only the helper thread can end it.
            PressWhenStarted("Finish");
            Console.WriteLine("RunWizard(AT_TwoFaceCheck): " + WizardRemoteControl.RunWizard(path, password, ip, ECheckWizardType.AT_TwoFaceCheck));
            PressWhenStarted("Cancel");
            Console.WriteLine("RunWizard(AT_TipCompensation): " + WizardRemoteControl.RunWizard(path, password, ip, ECompensationWizardType.AT_TipCompensation));

            // Jobs 2 and 3: a wizard in the background, remote-controlled while it runs.
            var finished = new ManualResetEvent(false);
            // Subscribed before RunWizardAsync, so a quick finish cannot raise the event before a
            // handler is attached.
            WizardRemoteControl.WizardHasFinished += result =>
            {
                Console.WriteLine("WizardHasFinished: " + result);
                finished.Set();
            };
            WizardRemoteControl.RunWizardAsync(path, password, ip, ECompensationWizardType.AT_AngleCompensation);
            Console.WriteLine("WaitUntilWizardHasStarted: " + WizardRemoteControl.WaitUntilWizardHasStarted(30));
            WizardRemoteControl.SetFieldValue("Temperature", "20.5");
            Console.WriteLine("WaitUntilWizardHasFinished(2) while running: " + WizardRemoteControl.WaitUntilWizardHasFinished(2));
            WizardRemoteControl.PressButton("Finish");
            Console.WriteLine("WaitUntilWizardHasFinished(30): " + WizardRemoteControl.WaitUntilWizardHasFinished(30));
            // Waits up to five seconds for the handler above to run, so its line prints before
            // WizardResult.
            finished.WaitOne(5000);
            Console.WriteLine("WizardResult: " + WizardRemoteControl.WizardResult);

            // Job 4: the preconditions the wizard published; with an impediments file it refuses to start.
            if (args.Length > 2)
            {
                // Set only for this one run and cleared right after it.
                Environment.SetEnvironmentVariable("WIZARD_IMPEDIMENTS", args[2]);
                Console.WriteLine("RunWizard(with impediments): " + WizardRemoteControl.RunWizard(path, password, ip, ECheckWizardType.AT_ScaleBarCheck));
                Environment.SetEnvironmentVariable("WIZARD_IMPEDIMENTS", null);
            }
            Console.WriteLine("GetImpediments: [" + string.Join(", ", WizardRemoteControl.GetImpediments()) + "]");
            return 0;
        }

        private static void PressWhenStarted(string button)
        {
            // A background thread, so it never keeps the process alive after Run returns.
            new Thread(() =>
            {
                // If the wizard does not start in time, no button is pressed.
                if (WizardRemoteControl.WaitUntilWizardHasStarted(30))
                {
                    WizardRemoteControl.PressButton(button);
                }
            }) { IsBackground = true }.Start();
        }
    }
}
