namespace Dalrodex.BankConnect.Communication.BCService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class activateServiceAgreement1 {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://bankconnect.dk/schema/2014")]
        public technicalAddress technicalAddress;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://bankconnect.dk/schema/2014")]
        public ActivationHeader activationHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://bankconnect.dk/schema/2014", Order=0)]
        public activateServiceAgreement activateServiceAgreement;
        
        public activateServiceAgreement1() {
        }
        
        public activateServiceAgreement1(technicalAddress technicalAddress, ActivationHeader activationHeader, activateServiceAgreement activateServiceAgreement) {
            this.technicalAddress = technicalAddress;
            this.activationHeader = activationHeader;
            this.activateServiceAgreement = activateServiceAgreement;
        }
    }
}
