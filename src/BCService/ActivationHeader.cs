namespace Dalrodex.BankConnect.Communication.BCService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://bankconnect.dk/schema/2014")]
    public partial class ActivationHeader {
        
        private organisationIdentification organisationIdentificationField;
        
        private string functionIdentificationField;
        
        private erpInformation erpInformationField;
        
        private string endToEndMessageIdField;
        
        private System.DateTime createDateTimeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public organisationIdentification organisationIdentification {
            get {
                return this.organisationIdentificationField;
            }
            set {
                this.organisationIdentificationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string functionIdentification {
            get {
                return this.functionIdentificationField;
            }
            set {
                this.functionIdentificationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public erpInformation erpInformation {
            get {
                return this.erpInformationField;
            }
            set {
                this.erpInformationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string endToEndMessageId {
            get {
                return this.endToEndMessageIdField;
            }
            set {
                this.endToEndMessageIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public System.DateTime createDateTime {
            get {
                return this.createDateTimeField;
            }
            set {
                this.createDateTimeField = value;
            }
        }
    }
}
