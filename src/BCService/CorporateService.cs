namespace Dalrodex.BankConnect.Communication.BCService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://bankconnect.dk/schema/2014", ConfigurationName="BCService.CorporateService")]
    public interface CorporateService {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:getBankCertificate", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getBankCertificateResponse1 getBankCertificate(getBankCertificate1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:getBankCertificate", ReplyAction="*")]
        System.Threading.Tasks.Task<getBankCertificateResponse1> getBankCertificateAsync(getBankCertificate1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:activateServiceAgreement", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        activateServiceAgreementResponse1 activateServiceAgreement(activateServiceAgreement1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:activateServiceAgreement", ReplyAction="*")]
        System.Threading.Tasks.Task<activateServiceAgreementResponse1> activateServiceAgreementAsync(activateServiceAgreement1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:renewCustomerCertificate", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        renewCustomerCertificateResponse1 renewCustomerCertificate(renewCustomerCertificate1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:renewCustomerCertificate", ReplyAction="*")]
        System.Threading.Tasks.Task<renewCustomerCertificateResponse1> renewCustomerCertificateAsync(renewCustomerCertificate1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:transferPayment", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        transferPaymentsResponse transferPayments(transferPayment1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:transferPayment", ReplyAction="*")]
        System.Threading.Tasks.Task<transferPaymentsResponse> transferPaymentsAsync(transferPayment1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:getStatus", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getStatusResponse1 getStatus(getStatus1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:getStatus", ReplyAction="*")]
        System.Threading.Tasks.Task<getStatusResponse1> getStatusAsync(getStatus1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:getCustomerStatement", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getCustomerStatementResponse1 getCustomerStatement(getCustomerStatement1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:getCustomerStatement", ReplyAction="*")]
        System.Threading.Tasks.Task<getCustomerStatementResponse1> getCustomerStatementAsync(getCustomerStatement1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:getDebitCreditNotification", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getDebitCreditNotificationResponse1 getDebitCreditNotification(getDebitCreditNotification1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:getDebitCreditNotification", ReplyAction="*")]
        System.Threading.Tasks.Task<getDebitCreditNotificationResponse1> getDebitCreditNotificationAsync(getDebitCreditNotification1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:getCustomerAccountReport", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getCustomerAccountReportResponse1 getCustomerAccountReport(getCustomerAccountReport1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:getCustomerAccountReport", ReplyAction="*")]
        System.Threading.Tasks.Task<getCustomerAccountReportResponse1> getCustomerAccountReportAsync(getCustomerAccountReport1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:getAlternate", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getAlternateResponse1 getAlternate(getAlternate1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:CorporateService:getAlternate", ReplyAction="*")]
        System.Threading.Tasks.Task<getAlternateResponse1> getAlternateAsync(getAlternate1 request);
    }
}
