/*
 * Internal check wizard names. A public value is cast to this enum, and the member name from
 * ToString becomes the /wizard argument.
 */
namespace TrackerPilot.WizardRemoteControl
{
    internal enum EInternalCheckWizardType
    {
        AT9xx_MeasurementCheck3D = 100,
        AT9xx_MeasurementCheck6D = 101,
        AT9xx_StylusCheck = 102,

		AT4xx_TwoFaceCheck = 200,
		AT4xx_ScaleBarCheck = 201,
		AT4xx_AngleCheck = 202,
		AT4xx_ADMCheck = 203,
        AT4xx_TipCheck = 204,
		AT_ProbeCheck = 205,
    }
}
