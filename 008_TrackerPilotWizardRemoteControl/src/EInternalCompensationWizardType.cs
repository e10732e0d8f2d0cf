/*
 * Internal compensation wizard names. WizardRemoteControl casts a public value to this enum and
 * passes the resulting member name as the /wizard command-line argument.
 */
namespace TrackerPilot.WizardRemoteControl
{
    internal enum EInternalCompensationWizardType
    {
        AT9xx_StylusCompensation = 100,
        AT9xx_ShankCompensation = 101,
        AT9xx_CreateVirtualStylus = 102,
        AT9xx_EditVirtualStylus = 103,

        AT4xx_AdmCompensation = 200,
        AT4xx_AngleCompensation = 201,
        AT4xx_TipCompensation = 202,

		AT_AxesGradientCompensation = 300,
    }
}
