/*
 * Outcome codes of a wizard run. The child process exit code is cast straight to this enum, so
 * each number matters.
 */
namespace TrackerPilot.WizardRemoteControl
{
    public enum EWizardResult
    {
        Passed = 0,
        PathToTrackerPilotWrong = 1,
        ParameterPassingError = 2,
        WizardTypeNotSupported = 3,
        CouldNotConnect = 4,
        MeasurementsOutOfTolerance = 5,
        CancelledByUser = 6,
        ExceptionOccurred = 7,
        ImpedimentBlocking = 8
    }
}
