/*
 * Public compensation wizard choices. The numbers must match EInternalCompensationWizardType,
 * because WizardRemoteControl maps between them by casting, not by name.
 */
namespace TrackerPilot.WizardRemoteControl
{
    public enum ECompensationWizardType
    {
        AT9xx_StylusCompensation = 100,
        AT9xx_ShankCompensation = 101,
        AT9xx_CreateVirtualStylus = 102,
        AT9xx_EditVirtualStylus = 103,

        AT_AdmCompensation = 200,
        AT_AngleCompensation = 201,
        AT_TipCompensation = 202,

		AT_AxesGradientCompensation = 300,
    }
}
