namespace Dalrodex.BankConnect.Communication.BCService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://bankconnect.dk/schema/2014")]
    public partial class erpInformation {
        
        private string erpsystemField;
        
        private string erpversionField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string erpsystem {
            get {
                return this.erpsystemField;
            }
            set {
                this.erpsystemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string erpversion {
            get {
                return this.erpversionField;
            }
            set {
                this.erpversionField = value;
            }
        }
    }
}
