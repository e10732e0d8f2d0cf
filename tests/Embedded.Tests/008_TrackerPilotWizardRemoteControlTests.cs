/*
 * Runs the static WizardRemoteControl API against the wizard executables beside the test assembly,
 * which log their start arguments and the commands they receive into a .log file next to
 * themselves. A blocking RunWizard needs a button press from elsewhere, so PressWhenStarted
 * presses it from a background thread. The RunWizardAsync tests press buttons themselves after
 * WaitUntilWizardHasStarted. Outcomes come back as EWizardResult, and impediments are supplied
 * through the WIZARD_IMPEDIMENTS environment variable.
 */
using System;
using System.IO;
using System.Threading;
using TrackerPilot.WizardRemoteControl;
using Xunit;

namespace Embedded.Tests
{
    /// <summary>
    /// WizardRemoteControl against the stand-in wizard program (stubs/TrackerPilot), which logs what it receives beside itself.
    /// </summary>
    public class TrackerPilotWizardRemoteControlTests
    {
        private const string Ip = "127.0.0.1";
        private static readonly string Wizard = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TrackerPilot.exe");
        /// <summary>
        /// A second executable, used for the below-version-14 start without a password.
        /// </summary>
        private static readonly string WizardV13 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TrackerPilotV13.exe");

        private static string FreshLog(string exe)
        {
            // The log path is the executable path with .log; deleting it first means reads see
            // only this test's run.
            string log = Path.ChangeExtension(exe, ".log");
            File.Delete(log);
            return log;
        }

        private static void PressWhenStarted(string button)
        {
            // A background thread, so it cannot keep the test process alive; if the wizard has not
            // started within 30 seconds, nothing is pressed.
            new Thread(() =>
            {
                if (WizardRemoteControl.WaitUntilWizardHasStarted(30))
                {
                    WizardRemoteControl.PressButton(button);
                }
            }) { IsBackground = true }.Start();
        }

        [Fact]
        public void RunWizard_BothForms_ReturnTheButtonsResult_AndAMissingPathIsReported()
        {
            // Finish maps to Passed and Cancel to CancelledByUser; a path that does not exist
            // gives PathToTrackerPilotWrong, so no press is queued for it.
            PressWhenStarted("Finish");
            Assert.Equal(EWizardResult.Passed, WizardRemoteControl.RunWizard(Wizard, "pw", Ip, ECheckWizardType.AT_TwoFaceCheck));
            PressWhenStarted("Cancel");
            Assert.Equal(EWizardResult.CancelledByUser, WizardRemoteControl.RunWizard(Wizard, "pw", Ip, ECompensationWizardType.AT_TipCompensation));
            Assert.Equal(EWizardResult.PathToTrackerPilotWrong, WizardRemoteControl.RunWizard(Wizard + ".missing", "pw", Ip, ECheckWizardType.AT_AngleCheck));
        }

        [Fact]
        public void RunWizardAsync_AfterAFinishedRun_WaitsForTheNewWizard_AndRaisesFinished()
        {
            PressWhenStarted("Finish");
            // A finished run comes first, so the async run must wait for the new wizard instead of
            // reporting the earlier one as finished.
            WizardRemoteControl.RunWizard(Wizard, "pw", Ip, ECheckWizardType.AT_ADMCheck);
            EWizardResult? raised = null;
            WizardRemoteControl.WizardHasFinishedHandler handler = r => raised = r;
            WizardRemoteControl.WizardHasFinished += handler;
            try
            {
                WizardRemoteControl.RunWizardAsync(Wizard, "pw", Ip, ECompensationWizardType.AT_AngleCompensation);
                Assert.True(WizardRemoteControl.WaitUntilWizardHasStarted(30));
                // The one-second wait returns false because the new wizard keeps running until
                // Finish is pressed.
                Assert.False(WizardRemoteControl.WaitUntilWizardHasFinished(1));
                WizardRemoteControl.PressButton("Finish");
                Assert.True(WizardRemoteControl.WaitUntilWizardHasFinished(30));
                Assert.Equal(EWizardResult.Passed, WizardRemoteControl.WizardResult);
                // WizardHasFinished may be raised after the wait returns, so the test polls for up
                // to 50 × 100 ms = 5 seconds.
                for (int i = 0; i < 50 && raised == null; i++) Thread.Sleep(100);
                Assert.Equal(EWizardResult.Passed, raised);
            }
            finally
            {
                // The event is static, so the handler is removed or later tests would keep writing
                // into this closure.
                WizardRemoteControl.WizardHasFinished -= handler;
            }
        }

        [Fact]
        public void SetFieldValue_AndPressButton_ReachTheRunningWizard()
        {
            string log = FreshLog(Wizard);
            WizardRemoteControl.RunWizardAsync(Wizard, "pw", Ip, ECheckWizardType.AT_ProbeCheck);
            Assert.True(WizardRemoteControl.WaitUntilWizardHasStarted(30));
            WizardRemoteControl.SetFieldValue("Temperature", "20.5");
            WizardRemoteControl.PressButton("Cancel");
            Assert.True(WizardRemoteControl.WaitUntilWizardHasFinished(30));
            Assert.Equal(EWizardResult.CancelledByUser, WizardRemoteControl.WizardResult);
            string received = File.ReadAllText(log);
            // The wizard name, IP and password arrive in that order on the command line.
            Assert.Contains("/wizard=AT_ProbeCheck /ip=127.0.0.1 /password=pw", received);
            Assert.Contains("field Temperature = 20.5", received);
        }

        [Fact]
        public void GetImpediments_ReadsNumbersUpToTheFirstBlankLine_SkippingOthers()
        {
            string file = Path.GetTempFileName();
            // Lines are 3, a non-number, 17, a blank line and 5: the non-number is skipped and
            // reading stops at the blank line, so 5 is never read and the result is 3, 17.
            File.WriteAllText(file, "3\nnot a number\n17\n\n5\n");
            Environment.SetEnvironmentVariable("WIZARD_IMPEDIMENTS", file);
            try
            {
                // With impediments present, the run ends as ImpedimentBlocking.
                Assert.Equal(EWizardResult.ImpedimentBlocking, WizardRemoteControl.RunWizard(Wizard, "pw", Ip, ECheckWizardType.AT_ScaleBarCheck));
            }
            finally
            {
                Environment.SetEnvironmentVariable("WIZARD_IMPEDIMENTS", null);
                File.Delete(file);
            }
            // Called after the variable is cleared and the file deleted, so the numbers must have
            // been kept from the run itself.
            Assert.Equal(new[] { 3, 17 }, WizardRemoteControl.GetImpediments());
        }

        [Fact]
        public void AWizardBelowVersion14_IsStartedWithoutPassword()
        {
            string log = FreshLog(WizardV13);
            PressWhenStarted("Finish");
            Assert.Equal(EWizardResult.Passed, WizardRemoteControl.RunWizard(WizardV13, "pw", Ip, ECheckWizardType.AT_TipCheck));
            string started = File.ReadAllLines(log)[0];
            // The older wizard gets no /password, and its type is named AT4xx_TipCheck instead of
            // AT_TipCheck.
            Assert.Equal("started: /wizard=AT4xx_TipCheck /ip=127.0.0.1", started);
        }
    }
}
