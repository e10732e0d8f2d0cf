/*
 * Public check wizard choices. Each number equals its EInternalCheckWizardType counterpart,
 * because the mapping between them is a plain cast.
 */
namespace TrackerPilot.WizardRemoteControl
{
    public enum ECheckWizardType
    {
        AT9xx_MeasurementCheck3D = 100,
        AT9xx_MeasurementCheck6D = 101,
        AT9xx_StylusCheck = 102,

        AT_TwoFaceCheck = 200,
        AT_ScaleBarCheck = 201,
        AT_AngleCheck = 202,
        AT_ADMCheck = 203,
        AT_TipCheck = 204,
		AT_ProbeCheck = 205,
    }
}
