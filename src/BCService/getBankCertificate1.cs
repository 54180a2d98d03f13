namespace Dalrodex.BankConnect.Communication.BCService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class getBankCertificate1 {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://bankconnect.dk/schema/2014")]
        public technicalAddress technicalAddress;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://bankconnect.dk/schema/2014")]
        public ActivationHeader activationHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://bankconnect.dk/schema/2014", Order=0)]
        public getBankCertificate getBankCertificate;
        
        public getBankCertificate1() {
        }
        
        public getBankCertificate1(technicalAddress technicalAddress, ActivationHeader activationHeader, getBankCertificate getBankCertificate) {
            this.technicalAddress = technicalAddress;
            this.activationHeader = activationHeader;
            this.getBankCertificate = getBankCertificate;
        }
    }
}
