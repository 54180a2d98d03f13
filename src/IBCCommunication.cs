/*
 * Defines the COM-facing contract for the bank operations. Callers exchange MSXML DOMDocument30
 * XML documents instead of .NET types. Every method also takes the same message metadata: creation
 * time, end-to-end message id, ERP system and version, country code, main registration number and
 * function identification.
 */
using System;
using MSXML2;
namespace Dalrodex.BankConnect.Communication
{
    using System.Runtime.InteropServices;


    /// <summary>
    /// The fixed Guid and the dual interface type bind COM clients to this exact member order and
    /// signature, so changing either breaks existing callers.
    /// </summary>
    [ComVisible(true), Guid("4B8878C9-F5F8-440D-B3AC-4801AEB9B4C5"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBCCommunication 
    {
        DOMDocument30 GetBankCertificate_COM(DateTime creationTime, string endToEndMessageId, string erpSystem, string erpVersion, string countryCode, string mainRegistrationNumber, string functionIdentification);

        DOMDocument30 GetCustomerCertificate_COM(DOMDocument30 certificates, DateTime creationTime, string endToEndMessageId, string erpSystem, string erpVersion, string countryCode, string mainRegistrationNumber, string functionIdentification, string activationCode, string password);

        /// <summary>
        /// Because certificates is passed by ref, the implementation can hand a replacement
        /// document back to the caller.
        /// </summary>
        DOMDocument30 RenewCertificate_COM(ref DOMDocument30 certificates, string format, DateTime creationTime, string endToEndMessageId, string erpSystem, string erpVersion, string countryCode, string mainRegistrationNumber, string functionIdentification, string password);

        DOMDocument30 TransferPayment_COM(ref DOMDocument30 certificates, DOMDocument30 payment, string format, DateTime creationTime, string endToEndMessageId, string erpSystem, string erpVersion, string countryCode, string mainRegistrationNumber, string functionIdentification);

        DOMDocument30 GetMethod_COM(ref DOMDocument30 certificates, string getType, string format, DateTime creationTime, string endToEndMessageId, string erpSystem, string erpVersion, string countryCode, string mainRegistrationNumber, string functionIdentification);
    }
}
