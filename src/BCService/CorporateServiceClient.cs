namespace Dalrodex.BankConnect.Communication.BCService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CorporateServiceClient : System.ServiceModel.ClientBase<CorporateService>, CorporateService {
        
        public CorporateServiceClient() {
        }
        
        public CorporateServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CorporateServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CorporateServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CorporateServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        BCService.getBankCertificateResponse1 BCService.CorporateService.getBankCertificate(BCService.getBankCertificate1 request) {
            return base.Channel.getBankCertificate(request);
        }
        
        public BCService.getBankCertificateResponse getBankCertificate(ref BCService.technicalAddress technicalAddress, ref BCService.ActivationHeader activationHeader, BCService.getBankCertificate getBankCertificate1) {
            BCService.getBankCertificate1 inValue = new BCService.getBankCertificate1();
            inValue.technicalAddress = technicalAddress;
            inValue.activationHeader = activationHeader;
            inValue.getBankCertificate = getBankCertificate1;
            BCService.getBankCertificateResponse1 retVal = ((BCService.CorporateService)(this)).getBankCertificate(inValue);
            technicalAddress = retVal.technicalAddress;
            activationHeader = retVal.activationHeader;
            return retVal.getBankCertificateResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<BCService.getBankCertificateResponse1> BCService.CorporateService.getBankCertificateAsync(BCService.getBankCertificate1 request) {
            return base.Channel.getBankCertificateAsync(request);
        }
        
        public System.Threading.Tasks.Task<BCService.getBankCertificateResponse1> getBankCertificateAsync(BCService.technicalAddress technicalAddress, BCService.ActivationHeader activationHeader, BCService.getBankCertificate getBankCertificate) {
            BCService.getBankCertificate1 inValue = new BCService.getBankCertificate1();
            inValue.technicalAddress = technicalAddress;
            inValue.activationHeader = activationHeader;
            inValue.getBankCertificate = getBankCertificate;
            return ((BCService.CorporateService)(this)).getBankCertificateAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        BCService.activateServiceAgreementResponse1 BCService.CorporateService.activateServiceAgreement(BCService.activateServiceAgreement1 request) {
            return base.Channel.activateServiceAgreement(request);
        }
        
        public BCService.activateServiceAgreementResponse activateServiceAgreement(ref BCService.technicalAddress technicalAddress, ref BCService.ActivationHeader activationHeader, BCService.activateServiceAgreement activateServiceAgreement1) {
            BCService.activateServiceAgreement1 inValue = new BCService.activateServiceAgreement1();
            inValue.technicalAddress = technicalAddress;
            inValue.activationHeader = activationHeader;
            inValue.activateServiceAgreement = activateServiceAgreement1;
            BCService.activateServiceAgreementResponse1 retVal = ((BCService.CorporateService)(this)).activateServiceAgreement(inValue);
            technicalAddress = retVal.technicalAddress;
            activationHeader = retVal.activationHeader;
            return retVal.activateServiceAgreementResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<BCService.activateServiceAgreementResponse1> BCService.CorporateService.activateServiceAgreementAsync(BCService.activateServiceAgreement1 request) {
            return base.Channel.activateServiceAgreementAsync(request);
        }
        
        public System.Threading.Tasks.Task<BCService.activateServiceAgreementResponse1> activateServiceAgreementAsync(BCService.technicalAddress technicalAddress, BCService.ActivationHeader activationHeader, BCService.activateServiceAgreement activateServiceAgreement) {
            BCService.activateServiceAgreement1 inValue = new BCService.activateServiceAgreement1();
            inValue.technicalAddress = technicalAddress;
            inValue.activationHeader = activationHeader;
            inValue.activateServiceAgreement = activateServiceAgreement;
            return ((BCService.CorporateService)(this)).activateServiceAgreementAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        BCService.renewCustomerCertificateResponse1 BCService.CorporateService.renewCustomerCertificate(BCService.renewCustomerCertificate1 request) {
            return base.Channel.renewCustomerCertificate(request);
        }
        
        public BCService.renewCustomerCertificateResponse renewCustomerCertificate(ref BCService.technicalAddress technicalAddress, ref BCService.ServiceHeader serviceHeader, BCService.renewCustomerCertificate renewCustomerCertificate1) {
            BCService.renewCustomerCertificate1 inValue = new BCService.renewCustomerCertificate1();
            inValue.technicalAddress = technicalAddress;
            inValue.serviceHeader = serviceHeader;
            inValue.renewCustomerCertificate = renewCustomerCertificate1;
            BCService.renewCustomerCertificateResponse1 retVal = ((BCService.CorporateService)(this)).renewCustomerCertificate(inValue);
            technicalAddress = retVal.technicalAddress;
            serviceHeader = retVal.serviceHeader;
            return retVal.renewCustomerCertificateResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<BCService.renewCustomerCertificateResponse1> BCService.CorporateService.renewCustomerCertificateAsync(BCService.renewCustomerCertificate1 request) {
            return base.Channel.renewCustomerCertificateAsync(request);
        }
        
        public System.Threading.Tasks.Task<BCService.renewCustomerCertificateResponse1> renewCustomerCertificateAsync(BCService.technicalAddress technicalAddress, BCService.ServiceHeader serviceHeader, BCService.renewCustomerCertificate renewCustomerCertificate) {
            BCService.renewCustomerCertificate1 inValue = new BCService.renewCustomerCertificate1();
            inValue.technicalAddress = technicalAddress;
            inValue.serviceHeader = serviceHeader;
            inValue.renewCustomerCertificate = renewCustomerCertificate;
            return ((BCService.CorporateService)(this)).renewCustomerCertificateAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        BCService.transferPaymentsResponse BCService.CorporateService.transferPayments(BCService.transferPayment1 request) {
            return base.Channel.transferPayments(request);
        }
        
        public BCService.transferPaymentResponse transferPayments(ref BCService.technicalAddress technicalAddress, ref BCService.ServiceHeader serviceHeader, BCService.transferPayment transferPayment) {
            BCService.transferPayment1 inValue = new BCService.transferPayment1();
            inValue.technicalAddress = technicalAddress;
            inValue.serviceHeader = serviceHeader;
            inValue.transferPayment = transferPayment;
            BCService.transferPaymentsResponse retVal = ((BCService.CorporateService)(this)).transferPayments(inValue);
            technicalAddress = retVal.technicalAddress;
            serviceHeader = retVal.serviceHeader;
            return retVal.transferPaymentResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<BCService.transferPaymentsResponse> BCService.CorporateService.transferPaymentsAsync(BCService.transferPayment1 request) {
            return base.Channel.transferPaymentsAsync(request);
        }
        
        public System.Threading.Tasks.Task<BCService.transferPaymentsResponse> transferPaymentsAsync(BCService.technicalAddress technicalAddress, BCService.ServiceHeader serviceHeader, BCService.transferPayment transferPayment) {
            BCService.transferPayment1 inValue = new BCService.transferPayment1();
            inValue.technicalAddress = technicalAddress;
            inValue.serviceHeader = serviceHeader;
            inValue.transferPayment = transferPayment;
            return ((BCService.CorporateService)(this)).transferPaymentsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        BCService.getStatusResponse1 BCService.CorporateService.getStatus(BCService.getStatus1 request) {
            return base.Channel.getStatus(request);
        }
        
        public BCService.getStatusResponse getStatus(ref BCService.technicalAddress technicalAddress, ref BCService.ServiceHeader serviceHeader, BCService.getStatus getStatus1) {
            BCService.getStatus1 inValue = new BCService.getStatus1();
            inValue.technicalAddress = technicalAddress;
            inValue.serviceHeader = serviceHeader;
            inValue.getStatus = getStatus1;
            BCService.getStatusResponse1 retVal = ((BCService.CorporateService)(this)).getStatus(inValue);
            technicalAddress = retVal.technicalAddress;
            serviceHeader = retVal.serviceHeader;
            return retVal.getStatusResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<BCService.getStatusResponse1> BCService.CorporateService.getStatusAsync(BCService.getStatus1 request) {
            return base.Channel.getStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<BCService.getStatusResponse1> getStatusAsync(BCService.technicalAddress technicalAddress, BCService.ServiceHeader serviceHeader, BCService.getStatus getStatus) {
            BCService.getStatus1 inValue = new BCService.getStatus1();
            inValue.technicalAddress = technicalAddress;
            inValue.serviceHeader = serviceHeader;
            inValue.getStatus = getStatus;
            return ((BCService.CorporateService)(this)).getStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        BCService.getCustomerStatementResponse1 BCService.CorporateService.getCustomerStatement(BCService.getCustomerStatement1 request) {
            return base.Channel.getCustomerStatement(request);
        }
        
        public BCService.getCustomerStatementResponse getCustomerStatement(ref BCService.technicalAddress technicalAddress, ref BCService.ServiceHeader serviceHeader, BCService.getCustomerStatement getCustomerStatement1) {
            BCService.getCustomerStatement1 inValue = new BCService.getCustomerStatement1();
            inValue.technicalAddress = technicalAddress;
            inValue.serviceHeader = serviceHeader;
            inValue.getCustomerStatement = getCustomerStatement1;
            BCService.getCustomerStatementResponse1 retVal = ((BCService.CorporateService)(this)).getCustomerStatement(inValue);
            technicalAddress = retVal.technicalAddress;
            serviceHeader = retVal.serviceHeader;
            return retVal.getCustomerStatementResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<BCService.getCustomerStatementResponse1> BCService.CorporateService.getCustomerStatementAsync(BCService.getCustomerStatement1 request) {
            return base.Channel.getCustomerStatementAsync(request);
        }
        
        public System.Threading.Tasks.Task<BCService.getCustomerStatementResponse1> getCustomerStatementAsync(BCService.technicalAddress technicalAddress, BCService.ServiceHeader serviceHeader, BCService.getCustomerStatement getCustomerStatement) {
            BCService.getCustomerStatement1 inValue = new BCService.getCustomerStatement1();
            inValue.technicalAddress = technicalAddress;
            inValue.serviceHeader = serviceHeader;
            inValue.getCustomerStatement = getCustomerStatement;
            return ((BCService.CorporateService)(this)).getCustomerStatementAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        BCService.getDebitCreditNotificationResponse1 BCService.CorporateService.getDebitCreditNotification(BCService.getDebitCreditNotification1 request) {
            return base.Channel.getDebitCreditNotification(request);
        }
        
        public BCService.getDebitCreditNotificationResponse getDebitCreditNotification(ref BCService.technicalAddress technicalAddress, ref BCService.ServiceHeader serviceHeader, BCService.getDebitCreditNotification getDebitCreditNotification1) {
            BCService.getDebitCreditNotification1 inValue = new BCService.getDebitCreditNotification1();
            inValue.technicalAddress = technicalAddress;
            inValue.serviceHeader = serviceHeader;
            inValue.getDebitCreditNotification = getDebitCreditNotification1;
            BCService.getDebitCreditNotificationResponse1 retVal = ((BCService.CorporateService)(this)).getDebitCreditNotification(inValue);
            technicalAddress = retVal.technicalAddress;
            serviceHeader = retVal.serviceHeader;
            return retVal.getDebitCreditNotificationResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<BCService.getDebitCreditNotificationResponse1> BCService.CorporateService.getDebitCreditNotificationAsync(BCService.getDebitCreditNotification1 request) {
            return base.Channel.getDebitCreditNotificationAsync(request);
        }
        
        public System.Threading.Tasks.Task<BCService.getDebitCreditNotificationResponse1> getDebitCreditNotificationAsync(BCService.technicalAddress technicalAddress, BCService.ServiceHeader serviceHeader, BCService.getDebitCreditNotification getDebitCreditNotification) {
            BCService.getDebitCreditNotification1 inValue = new BCService.getDebitCreditNotification1();
            inValue.technicalAddress = technicalAddress;
            inValue.serviceHeader = serviceHeader;
            inValue.getDebitCreditNotification = getDebitCreditNotification;
            return ((BCService.CorporateService)(this)).getDebitCreditNotificationAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        BCService.getCustomerAccountReportResponse1 BCService.CorporateService.getCustomerAccountReport(BCService.getCustomerAccountReport1 request) {
            return base.Channel.getCustomerAccountReport(request);
        }
        
        public BCService.getCustomerAccountReportResponse getCustomerAccountReport(ref BCService.technicalAddress technicalAddress, ref BCService.ServiceHeader serviceHeader, BCService.getCustomerAccountReport getCustomerAccountReport1) {
            BCService.getCustomerAccountReport1 inValue = new BCService.getCustomerAccountReport1();
            inValue.technicalAddress = technicalAddress;
            inValue.serviceHeader = serviceHeader;
            inValue.getCustomerAccountReport = getCustomerAccountReport1;
            BCService.getCustomerAccountReportResponse1 retVal = ((BCService.CorporateService)(this)).getCustomerAccountReport(inValue);
            technicalAddress = retVal.technicalAddress;
            serviceHeader = retVal.serviceHeader;
            return retVal.getCustomerAccountReportResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<BCService.getCustomerAccountReportResponse1> BCService.CorporateService.getCustomerAccountReportAsync(BCService.getCustomerAccountReport1 request) {
            return base.Channel.getCustomerAccountReportAsync(request);
        }
        
        public System.Threading.Tasks.Task<BCService.getCustomerAccountReportResponse1> getCustomerAccountReportAsync(BCService.technicalAddress technicalAddress, BCService.ServiceHeader serviceHeader, BCService.getCustomerAccountReport getCustomerAccountReport) {
            BCService.getCustomerAccountReport1 inValue = new BCService.getCustomerAccountReport1();
            inValue.technicalAddress = technicalAddress;
            inValue.serviceHeader = serviceHeader;
            inValue.getCustomerAccountReport = getCustomerAccountReport;
            return ((BCService.CorporateService)(this)).getCustomerAccountReportAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        BCService.getAlternateResponse1 BCService.CorporateService.getAlternate(BCService.getAlternate1 request) {
            return base.Channel.getAlternate(request);
        }
        
        public BCService.getAlternateResponse getAlternate(ref BCService.technicalAddress technicalAddress, ref BCService.ServiceHeader serviceHeader, BCService.getAlternate getAlternate1) {
            BCService.getAlternate1 inValue = new BCService.getAlternate1();
            inValue.technicalAddress = technicalAddress;
            inValue.serviceHeader = serviceHeader;
            inValue.getAlternate = getAlternate1;
            BCService.getAlternateResponse1 retVal = ((BCService.CorporateService)(this)).getAlternate(inValue);
            technicalAddress = retVal.technicalAddress;
            serviceHeader = retVal.serviceHeader;
            return retVal.getAlternateResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<BCService.getAlternateResponse1> BCService.CorporateService.getAlternateAsync(BCService.getAlternate1 request) {
            return base.Channel.getAlternateAsync(request);
        }
        
        public System.Threading.Tasks.Task<BCService.getAlternateResponse1> getAlternateAsync(BCService.technicalAddress technicalAddress, BCService.ServiceHeader serviceHeader, BCService.getAlternate getAlternate) {
            BCService.getAlternate1 inValue = new BCService.getAlternate1();
            inValue.technicalAddress = technicalAddress;
            inValue.serviceHeader = serviceHeader;
            inValue.getAlternate = getAlternate;
            return ((BCService.CorporateService)(this)).getAlternateAsync(inValue);
        }
    }
}
