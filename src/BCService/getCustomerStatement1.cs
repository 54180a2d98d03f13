namespace Dalrodex.BankConnect.Communication.BCService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class getCustomerStatement1 {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://bankconnect.dk/schema/2014")]
        public technicalAddress technicalAddress;
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://bankconnect.dk/schema/2014")]
        public ServiceHeader serviceHeader;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://bankconnect.dk/schema/2014", Order=0)]
        public getCustomerStatement getCustomerStatement;
        
        public getCustomerStatement1() {
        }
        
        public getCustomerStatement1(technicalAddress technicalAddress, ServiceHeader serviceHeader, getCustomerStatement getCustomerStatement) {
            this.technicalAddress = technicalAddress;
            this.serviceHeader = serviceHeader;
            this.getCustomerStatement = getCustomerStatement;
        }
    }
}
