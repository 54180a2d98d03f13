namespace Dalrodex.BankConnect.Communication.BCService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class activateServiceAgreementResponse1 {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://bankconnect.dk/schema/2014")]
        public technicalAddress technicalAddress;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://bankconnect.dk/schema/2014")]
        public ActivationHeader activationHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://bankconnect.dk/schema/2014", Order=0)]
        public activateServiceAgreementResponse activateServiceAgreementResponse;
        
        public activateServiceAgreementResponse1() {
        }
        
        public activateServiceAgreementResponse1(technicalAddress technicalAddress, ActivationHeader activationHeader, activateServiceAgreementResponse activateServiceAgreementResponse) {
            this.technicalAddress = technicalAddress;
            this.activationHeader = activationHeader;
            this.activateServiceAgreementResponse = activateServiceAgreementResponse;
        }
    }
}
