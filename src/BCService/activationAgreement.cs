namespace Dalrodex.BankConnect.Communication.BCService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://bankconnect.dk/schema/2014")]
    public partial class activationAgreement {
        
        private byte[] activationCodeField;
        
        private byte[] certificateRequestField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=0)]
        public byte[] activationCode {
            get {
                return this.activationCodeField;
            }
            set {
                this.activationCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=1)]
        public byte[] certificateRequest {
            get {
                return this.certificateRequestField;
            }
            set {
                this.certificateRequestField = value;
            }
        }
    }
}
