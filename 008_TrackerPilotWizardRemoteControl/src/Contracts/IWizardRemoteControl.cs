using System.ServiceModel;

namespace TrackerPilot.WizardRemoteControl.Contracts
{
    /// <summary>
    /// Service the wizard program hosts at http://localhost:22334/TrackerPilot/WizardRemoteControl
    /// while a wizard runs; WizardRemoteControl reaches it through a ChannelFactory.
    /// </summary>
    [ServiceContract]
    public interface IWizardRemoteControl
    {
        /// <summary>
        /// Answers once the wizard's service is up; the caller only checks that it does not throw.
        /// </summary>
        [OperationContract]
        string GetVersion();

        [OperationContract]
        void PressButton(string buttonName);

        [OperationContract]
        void SetFieldValue(string fieldName, string fieldValue);
    }
}
