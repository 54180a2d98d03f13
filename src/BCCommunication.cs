/*
 * Wraps a SOAP corporate banking service for certificate activation, renewal, payment transfer and
 * status retrieval. Each operation is exposed to .NET callers and, through the _COM variants that
 * pass XML text into COM DOM documents, to COM clients. Callers carry state between calls in a
 * small certificates document: the bank certificate serial, a bank central name and the customer
 * certificate serial. GetBankCertificate creates that document and GetCustomerCertificate fills in
 * the customer serial; the other operations read it, find both certificates in the current user's
 * personal store, and may replace the document when the bank certificate is near expiry. Renewal
 * and transfer bodies are signed with the customer key and AES-encrypted to the bank certificate,
 * while status requests are only signed. The bank central value chooses where each response keeps
 * its signature and key reference, and most failures come back as an <error> document instead of
 * an exception.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Net;
using System.Collections;
using System.Xml.Serialization;

// SOAP
using System.ServiceModel;
using System.ServiceModel.Security;
using System.IdentityModel.Tokens;
using System.ServiceModel.Description;

// .NET Cryptography
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;

// BouncyCastle
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Pkcs;

// Compress-DeCompress
using System.IO.Compression;
using System.Runtime.InteropServices;
using Dalrodex.BankConnect.Communication.BCService;
using EncryptedData = System.Security.Cryptography.Xml.EncryptedData;

namespace Dalrodex.BankConnect.Communication
{
    /// <summary>
    /// COM-visible entry point. The fixed Guid gives the class the same COM identity on every
    /// registration, and ClassInterfaceType.None means no class interface is generated, so COM
    /// clients reach the members only through IBCCommunication.
    /// </summary>
    [System.Runtime.InteropServices.Guid("D4CB1B33-4130-4530-84C4-6B48FA71A876")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class BCCommunication : IBCCommunication
    {
        /// <summary>
        /// Message id tag for status replies and COM error documents. BuildGetSoap sets it to the
        /// first 30 characters of a new GUID on every status request, GetStatus and
        /// CreateErrorMessage_COM read it, and it stays empty on an instance that has not yet built
        /// a status request.
        /// </summary>
        private string internalEndToEndId = string.Empty;
        /// <summary>
        /// Base service address, read from application settings once per instance. Most requests
        /// post to it unchanged; RenewCertificate appends "/renewCustomerCertificate" to it.
        /// </summary>
        private readonly string endPoint = Properties.Settings.Default.EndPoint;

        /// <summary>
        /// COM exposed version of the GetBankCertificate method
        /// </summary>
        /// <param name="creationTime">Time of calling the service</param>
        /// <param name="endToEndMessageId">Unique number for request</param>
        /// <param name="erpSystem">ERP system identifier</param>
        /// <param name="erpVersion">Version identifier</param>
        /// <param name="countryCode">Country code</param>
        /// <param name="mainRegistrationNumber">Registration number</param>
        /// <param name="functionIdentification">Function identification</param>
        /// <returns>COM DOMDocument - Gets the bank certificate</returns>
        public MSXML2.DOMDocument30 GetBankCertificate_COM(DateTime creationTime, string endToEndMessageId, string erpSystem,
                                                           string erpVersion, string countryCode, string mainRegistrationNumber,
                                                           string functionIdentification)
        {
            // The COM document is created late-bound from its class id and then filled from the
            // .NET result's XML text; this text round trip is the only bridge between the two DOMs
            // in every _COM method.
            MSXML2.DOMDocument30 certificatesCom = (MSXML2.DOMDocument30)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("F5078F32-C551-11D3-89B9-0000F81FE221")));


            // GetBankCertificate catches its own failures, so an error reaches the COM client as a
            // document whose root is <error>, copied through exactly like a normal result.
            XmlDocument certificatesNet = GetBankCertificate(creationTime, endToEndMessageId, erpSystem,
                                                 erpVersion, countryCode, mainRegistrationNumber,
                                                 functionIdentification);

            certificatesCom.loadXML(certificatesNet.OuterXml);

            return certificatesCom;
        }

        /// <summary>
        /// COM exposed version of the GetCustomerCertificate method
        /// </summary>
        /// <param name="certificates"><see cref="MSXML2.DOMDocument30"/> - COM document containing the certificates</param>
        /// <param name="creationTime">Time of calling the service</param>
        /// <param name="endToEndMessageId">Unique number for request</param>
        /// <param name="erpSystem">ERP system identifier</param>
        /// <param name="erpVersion">Version identifier</param>
        /// <param name="countryCode">Country code</param>
        /// <param name="mainRegistrationNumber">Registration number</param>
        /// <param name="functionIdentification">Function identification</param>
        /// <param name="activationCode">Activation code</param>
        /// <param name="password">Password of the certificate</param>
        /// <returns>COM DOMDocument - Certificates including the customer certificate</returns>
        public MSXML2.DOMDocument30 GetCustomerCertificate_COM(MSXML2.DOMDocument30 certificates, DateTime creationTime,
                                                               string endToEndMessageId, string erpSystem, string erpVersion,
                                                               string countryCode, string mainRegistrationNumber,
                                                               string functionIdentification, string activationCode, string password)
        {
            // The incoming COM document is parsed into a .NET copy; the .NET method works on that
            // copy, and its in-place edits are pushed back into the COM object afterwards.
            XmlDocument certificatesNet = new XmlDocument();
            MSXML2.DOMDocument30 customerCertCom = (MSXML2.DOMDocument30)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("F5078F32-C551-11D3-89B9-0000F81FE221")));

            // The xml property yields the COM document's serialized text, which LoadXml parses; a
            // malformed or empty document throws here, before any error-document handling applies.
            certificatesNet.LoadXml(certificates.xml);
            // GetCustomerCertificate writes the new customer serial into certificatesNet in place
            // and returns that same document on success, or a separate <error> document on
            // failure.
            XmlDocument customerCertNet = GetCustomerCertificate(certificatesNet, creationTime, endToEndMessageId, erpSystem, erpVersion, countryCode, mainRegistrationNumber, functionIdentification, activationCode, password);
            // certificates is not passed by ref, but the COM object itself is shared with the
            // caller, so reloading it here is how the new customer serial reaches the COM client's
            // own document.
            certificates.loadXML(certificatesNet.OuterXml);

            customerCertCom.loadXML(customerCertNet.OuterXml);
            return customerCertCom;
        }

        /// <summary>
        /// COM exposed version of the RenewCertificate method
        /// </summary>
        /// <param name="certificates"><see cref="MSXML2.DOMDocument30"/> - COM document containing the certificates</param>
        /// <param name="format">Format for the statuses</param>
        /// <param name="creationTime">Time of calling the service</param>
        /// <param name="endToEndMessageId">Unique number for request</param>
        /// <param name="erpSystem">ERP system identifier</param>
        /// <param name="erpVersion">Version identifier</param>
        /// <param name="countryCode">Country code</param>
        /// <param name="mainRegistrationNumber">Registration number</param>
        /// <param name="functionIdentification">Function identification</param>
        /// <param name="password">Password of the certificate</param>
        /// <returns>COM DOMDocument - Certificates including the newly renewed customer certificate</returns>
        public MSXML2.DOMDocument30 RenewCertificate_COM(ref MSXML2.DOMDocument30 certificates, string format,
                                                         DateTime creationTime, string endToEndMessageId, string erpSystem,
                                                         string erpVersion, string countryCode, string mainRegistrationNumber,
                                                         string functionIdentification, string password)
        {
            // Parses the COM certificates into a .NET document that RenewCertificate receives by
            // ref; the bank-certificate refresh inside it can replace the whole document, not only
            // edit it.
            XmlDocument certificatesNet = new XmlDocument();
            certificatesNet.LoadXml(certificates.xml);
            XmlDocument renewedCertificateNet = RenewCertificate(ref certificatesNet, format, creationTime, endToEndMessageId, erpSystem,
                                                 erpVersion, countryCode, mainRegistrationNumber, functionIdentification,
                                                 password);
            // Copying certificatesNet back, rather than the return value, keeps the caller's
            // document current: after a refresh it holds the new bank serial and after a
            // successful renewal the new customer serial, while the return value may be an <error>
            // document.
            certificates.loadXML(certificatesNet.OuterXml);
            MSXML2.DOMDocument30 renewedCertificateCom = (MSXML2.DOMDocument30)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("F5078F32-C551-11D3-89B9-0000F81FE221")));
            renewedCertificateCom.loadXML(renewedCertificateNet.OuterXml);

            return renewedCertificateCom;
        }

        /// <summary>
        /// COM exposed version of the TransferPayment method
        /// </summary>
        /// <param name="certificates"><see cref="MSXML2.DOMDocument30"/> - COM document containing the certificates</param>
        /// <param name="payment"><see cref="MSXML2.DOMDocument30"/> - COM document containing the payment to transfer</param>
        /// <param name="format">Format for the statuses</param>        
        /// <param name="creationTime">>Time of calling the service</param>
        /// <param name="endToEndMessageId">Unique number for request</param>
        /// <param name="erpSystem">ERP system identifier</param>
        /// <param name="erpVersion">Version identifier</param>
        /// <param name="countryCode">Country code</param>
        /// <param name="mainRegistrationNumber">Registration number</param>
        /// <param name="functionIdentification">Function identification</param>
        /// <returns>COM DOMDocument - Result of the transfer process</returns>
        public MSXML2.DOMDocument30 TransferPayment_COM(ref MSXML2.DOMDocument30 certificates, MSXML2.DOMDocument30 payment,
                                                        string format, DateTime creationTime, string endToEndMessageId,
                                                        string erpSystem, string erpVersion, string countryCode,
                                                        string mainRegistrationNumber, string functionIdentification)
        {
            // Both COM inputs are parsed into .NET documents; the payment is later re-serialized
            // from this parsed copy before compression.
            XmlDocument certificatesNet = new XmlDocument();
            XmlDocument paymentNet = new XmlDocument();

            certificatesNet.LoadXml(certificates.xml);
            paymentNet.LoadXml(payment.xml);
            // TransferPayment may swap certificatesNet for a refreshed document when the bank
            // certificate is within 90 days of expiry; its result is the decrypted payment
            // response or an <error> document.
            XmlDocument transferResponseNet = TransferPayment(ref certificatesNet, paymentNet, format, creationTime, endToEndMessageId,
                                                  erpSystem, erpVersion, countryCode, mainRegistrationNumber, functionIdentification);

            MSXML2.DOMDocument30 transferResponseCom = (MSXML2.DOMDocument30)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("F5078F32-C551-11D3-89B9-0000F81FE221")));
            transferResponseCom.loadXML(transferResponseNet.OuterXml);
            // Written back after the response is converted so the COM caller keeps any refreshed
            // bank serial for its next call.
            certificates.loadXML(certificatesNet.OuterXml);

            return transferResponseCom;
        }

        /// <summary>
        /// COM exposed version of GetMethod
        /// </summary>
        /// <param name="certificates"><see cref="MSXML2.DOMDocument30"/> - COM document containing the certificates</param>
        /// <param name="getType">Type of status to get (GetStatus,GetFileStatus)</param>
        /// <param name="format">Format for the statuses</param>
        /// <param name="creationTime">>Time of calling the service</param>
        /// <param name="endToEndMessageId">Unique number for request</param>
        /// <param name="erpSystem">ERP system identifier</param>
        /// <param name="erpVersion">Version identifier</param>
        /// <param name="countryCode">Country code</param>
        /// <param name="mainRegistrationNumber">Registration number</param>
        /// <param name="functionIdentification">Function identification</param>
        /// <returns>COM DOMDocument - An xml based on the statustype and format selected</returns>
        public MSXML2.DOMDocument30 GetMethod_COM(ref MSXML2.DOMDocument30 certificates, string getType, string format,
                                                  DateTime creationTime, string endToEndMessageId, string erpSystem,
                                                  string erpVersion, string countryCode, string mainRegistrationNumber,
                                                  string functionIdentification)
        {
            XmlDocument certificatesNet = new XmlDocument();
            certificatesNet.LoadXml(certificates.xml);

            // GetMethod keeps requesting statuses until the service reports no more messages or an
            // error occurs, and returns every reply collected under one <files> root.
            XmlDocument returnNet = GetMethod(ref certificatesNet, getType, format, creationTime, endToEndMessageId, erpSystem, erpVersion,
                                    countryCode, mainRegistrationNumber, functionIdentification);

            // Same write-back as the other ref wrappers: the COM document receives any
            // certificates document replaced during the bank-certificate check.
            certificates.loadXML(certificatesNet.OuterXml);

            MSXML2.DOMDocument30 returnCom = (MSXML2.DOMDocument30)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("F5078F32-C551-11D3-89B9-0000F81FE221")));
            returnCom.loadXML(returnNet.OuterXml);

            return returnCom;
        }

        /// <summary>
        /// COM exposed version of the CheckBankCertificate method
        /// </summary>
        /// <param name="certificates"><see cref="MSXML2.DOMDocument30"/> - COM document containing the certificates</param>
        /// <param name="bankCertificate">Bank certificate to check</param>
        /// <param name="erpSystem">ERP system identifier</param>
        /// <param name="erpVersion">Version identifier</param>
        /// <param name="countryCode">Country code</param>
        /// <param name="mainRegistrationNumber">Registration number</param>
        /// <param name="functionIdentification">Function identification</param>
        private void CheckBankCertificate_COM(ref MSXML2.DOMDocument30 certificates, X509Certificate2 bankCertificate,
                                          string erpSystem, string erpVersion, string countryCode, string mainRegistrationNumber, string functionIdentification)
        {
            // The bank certificate counts as due when it expires within 90 days of now: with
            // NotAfter 60 days ahead, now plus 90 days lies past it and a fresh bank certificate
            // is fetched; with NotAfter 120 days ahead nothing happens.
            if (DateTime.UtcNow.AddDays(90) > bankCertificate.NotAfter.ToUniversalTime())
            {
                // The customer serial is read before certificates is replaced, because the fresh
                // document from GetBankCertificate_COM has an empty custcertificate element.
                string customerCertificateSerialNumber = GetCustomerCertificateSerial_COM(certificates);
                // A GUID in its default text form has 36 characters, so Substring(0, 35) drops
                // only its last hex digit to form the message id; afterwards the saved customer
                // serial is written into the new document so the same customer certificate stays
                // paired with the new bank certificate.
                certificates = GetBankCertificate_COM(DateTime.UtcNow, Guid.NewGuid().ToString().Substring(0, 35), erpSystem, erpVersion, countryCode,
                                           mainRegistrationNumber, functionIdentification);
                ((MSXML2.IXMLDOMElement)certificates.getElementsByTagName("custcertificate")[0]).text = customerCertificateSerialNumber;
            }
        }

        /// <summary>
        /// Gets the bank certificate serial
        /// </summary>
        /// <param name="certificates">Extra certificates</param>
        /// <returns>Serial number of certificate</returns>
        private string GetBankCertificateSerial_COM(MSXML2.DOMDocument30 certificates)
        {
            try
            {
                // The text of the first bankcertificate element is the serial; a missing element
                // makes this line throw, and the catch passes the exception on unchanged.
                string bankCertificateSerialNumber = certificates.getElementsByTagName("bankcertificate")[0].text;
                return bankCertificateSerialNumber;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the customer certificate serial.
        /// </summary>
        /// <param name="certificates">Extra certificates</param>
        /// <returns>Serial number of certificate</returns>
        private string GetCustomerCertificateSerial_COM(MSXML2.DOMDocument30 certificates)
        {
            try
            {
                // Reads the customer serial the same way; on a document fresh from
                // CreateStandardCertificateXml_COM or from a bank-certificate fetch it is an empty
                // string.
                string customerCertificateSerialNumber = certificates.getElementsByTagName("custcertificate")[0].text;
                return customerCertificateSerialNumber;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the bank central.
        /// </summary>
        /// <param name="certificates">Extra certificates</param>
        /// <returns>Bank central</returns>
        private string GetBankCentralName_COM(MSXML2.DOMDocument30 certificates)
        {
            try
            {
                // The bank central name is the value the bank-specific branches switch on ("BEC",
                // "SDC" or "BD"), taken from the sender of the bank-certificate response.
                string bankCentralName = certificates.getElementsByTagName("bankcentral")[0].text;
                return bankCentralName;
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Creates the xml with standard nodes for certificate containing.
        /// </summary>
        /// <returns>An xml</returns>
        private MSXML2.DOMDocument30 CreateStandardCertificateXml_COM()
        {
            // Builds the empty certificates skeleton: a <certificates> root with bankcertificate,
            // bankcentral and custcertificate children in that order, all empty until the service
            // calls fill them.
            MSXML2.DOMDocument30 certificates = (MSXML2.DOMDocument30)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("F5078F32-C551-11D3-89B9-0000F81FE221")));
            // An xml processing instruction serves as the declaration and must be appended before
            // the root element so it ends up first.
            certificates.appendChild(certificates.createProcessingInstruction("xml", "version=\"1.0\""));

            // <certificates></certificates>
            MSXML2.IXMLDOMElement certificatesElement = certificates.createElement("certificates");
            // <bankcertificate></bankcertificate>
            MSXML2.IXMLDOMElement bankCertificateElement = certificates.createElement("bankcertificate");
            certificatesElement.appendChild(bankCertificateElement);
            // <bankcentral></bankcentral>
            MSXML2.IXMLDOMElement bankCentralElement = certificates.createElement("bankcentral");
            certificatesElement.appendChild(bankCentralElement);
            // <custcertificate></custcertificate>
            MSXML2.IXMLDOMElement custCertificateElement = certificates.createElement("custcertificate");
            certificatesElement.appendChild(custCertificateElement);

            certificates.appendChild(certificatesElement);
            return certificates;
        }
        
        /// <summary>
        /// Builds an errormessage returned from internal methods of this wrapper
        /// </summary>
        /// <param name="message">Wanted to return to consumer</param>
        /// <returns>Error document</returns>
        private MSXML2.DOMDocument30 CreateErrorMessage_COM(string message)
        {
            // Error documents from the COM side carry internalEndToEndId, which is empty unless
            // this instance has built a status request; the .NET version writes "NotSet" instead.
            MSXML2.DOMDocument30 errorMessage = (MSXML2.DOMDocument30)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("F5078F32-C551-11D3-89B9-0000F81FE221")));
            errorMessage.appendChild(errorMessage.createProcessingInstruction("xml", "version=\"1.0\""));

            MSXML2.IXMLDOMElement error = errorMessage.createElement("error");
            MSXML2.IXMLDOMElement messageNode = errorMessage.createElement("message");
            messageNode.setAttribute("endtoendid", this.internalEndToEndId);
            // The message goes in as a text node, so characters such as < or & are escaped rather
            // than parsed as markup.
            messageNode.appendChild(errorMessage.createTextNode(message));
            error.appendChild(messageNode);
            errorMessage.appendChild(error);
            return errorMessage;
        }

        /// <summary>
        /// Gets the bank certificate and puts it in the certificate store
        /// </summary>
        /// <param name="creationTime">Time of calling the service</param>
        /// <param name="endToEndMessageId">Unique number for request</param>
        /// <param name="erpSystem">ERP system identifier</param>
        /// <param name="erpVersion">Version identifier</param>
        /// <param name="countryCode">Country code</param>
        /// <param name="mainRegistrationNumber">Registration number</param>
        /// <param name="functionIdentification">Function identification</param>
        /// <returns>XML contaiing serial number for bank certificate</returns>
        public XmlDocument GetBankCertificate(DateTime creationTime, string endToEndMessageId, string erpSystem,
                                                      string erpVersion, string countryCode, string mainRegistrationNumber,
                                                      string functionIdentification)
        {
            // Everything, including the network call and certificate parsing, sits inside one try
            // so that any failure becomes an <error> document rather than an exception.
            try
            {
                // Standard wcf soap call. No authentication or signing needed to get bank cert
                

                var client = new BCService.CorporateServiceClient(new BasicHttpsBinding(), new EndpointAddress(this.endPoint));
                // Standard xml with serial and bank/cust tags
                XmlDocument certificates = CreateStandardCertificateXml();

                // The current user's personal store is opened read-write because the received
                // certificates are added to it; later calls find them there again by serial
                // number.
                X509Store storeMy = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                storeMy.Open(OpenFlags.ReadWrite);

                // The activation header is built straight from the caller's arguments; this call
                // applies no signing or encryption of its own.
                ActivationHeader header = new ActivationHeader();
                header.createDateTime = creationTime;
                header.endToEndMessageId = endToEndMessageId;
                header.erpInformation = new erpInformation() { erpsystem = erpSystem, erpversion = erpVersion };
                header.organisationIdentification = new organisationIdentification()
                {
                    isoCountryCode = countryCode,
                    mainRegistrationNumber = mainRegistrationNumber
                };
                header.functionIdentification = functionIdentification;

                // The proxy takes technicalAddress and the header by ref, so after the call these
                // locals may hold whatever the response carried; neither is read afterwards.
                technicalAddress tech = new technicalAddress();
                getBankCertificate getBankCertificate = new getBankCertificate();
                var certResponse = client.getBankCertificate(ref tech, ref header, getBankCertificate);

                // The response content is decoded as UTF-8 text so it can be searched for PEM
                // blocks; the raw bytes stay available for the fallback below.
                string certString = Encoding.UTF8.GetString(certResponse.corporateMessage.content);

                // Regex to make sure all certificats are put in the store
                string regex = "-{5}BEGIN CERTIFICATE-{5}\\s+([^-]+)-{5}END CERTIFICATE-{5}";
                // The pattern works because base64 never contains '-', so [^-]+ stops at the END
                // marker; each match's Value is the whole PEM block including both marker lines,
                // and that text is what X509Certificate2 is given.
                var matches = System.Text.RegularExpressions.Regex.Matches(certString, regex);

                X509Certificate2 bankCert = null;
                X509Certificate2 rootCert = null;

                // Exactly two blocks are read as root first and bank certificate second. With any
                // other count, zero, one or three and more, the whole content is loaded as one
                // certificate, so extra blocks are not stored separately.
                if (matches.Count == 2)
                {
                    string rootCertPem = matches[0].Value;
                    rootCert = new X509Certificate2(Encoding.UTF8.GetBytes(rootCertPem), string.Empty, X509KeyStorageFlags.Exportable);

                    string bankCertPem = matches[1].Value;
                    bankCert = new X509Certificate2(Encoding.UTF8.GetBytes(bankCertPem), string.Empty, X509KeyStorageFlags.Exportable);
                }
                else
                {
                    // Fallback: the content bytes themselves are handed to X509Certificate2 as a
                    // single certificate.
                    bankCert = new X509Certificate2(certResponse.corporateMessage.content, string.Empty, X509KeyStorageFlags.Exportable);
                }

                // The root certificate goes into the same personal store as the bank certificate,
                // not into a trusted-root store, and only when two blocks arrived.
                if (rootCert != null) { storeMy.Add(rootCert); }
                storeMy.Add(bankCert);

                // Close store when certificate is in
                storeMy.Close();

                // Return Element with serial number
                ((XmlElement)certificates.GetElementsByTagName("bankcertificate")[0]).InnerText = bankCert.SerialNumber;
                ((XmlElement)certificates.GetElementsByTagName("bankcentral")[0]).InnerText = certResponse.corporateMessage.sender;

                // bankcertificate receives the serial as X509Certificate2 reports it, a
                // hexadecimal string, and bankcentral receives the response sender;
                // GetCertificatesAndBank later finds the certificate by that exact serial text and
                // the bank-specific switches use the sender value.
                return certificates;
            }
            catch (Exception ex)
            {
                // The exception message and stack trace become the error document, so a failed
                // call still returns an XmlDocument, one whose root is <error>.
                return CreateErrorMessage_NET(ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets the customer certificate and puts it in the certificate store
        /// </summary>
        /// <param name="certificates">Empty certificates with nodes for bank cert and cust cert serial numbers</param>
        /// <param name="creationTime">Time of calling the service</param>
        /// <param name="endToEndMessageId">Unique number for request</param>
        /// <param name="erpSystem">ERP system identifier</param>
        /// <param name="erpVersion">Version identifier</param>
        /// <param name="countryCode">Country code</param>
        /// <param name="mainRegistrationNumber">Registration number</param>
        /// <param name="functionIdentification">Function identification</param>
        /// <param name="activationCode">Activation code</param>
        /// <param name="password">Password of the certificate</param>
        /// <returns>Full certificates with serial number of cust cert</returns>
        public XmlDocument GetCustomerCertificate(XmlDocument certificates, DateTime creationTime, string endToEndMessageId,
                                                  string erpSystem, string erpVersion, string countryCode, string mainRegistrationNumber,
                                                  string functionIdentification, string activationCode, string password)
        {
            // The outer try turns failures outside the request block, such as key generation or a
            // missing custcertificate element, into error documents; the inner try further down
            // covers the network exchange.
            try
            {
                X509Certificate2 bankCer = null;
                X509Certificate2 custCer = null;

                string bankCentral = string.Empty;

                // Passing false for getCustCertificate means only the bank certificate must
                // already be in the store; custCer stays null here, and the customer-expiry check
                // is skipped because it requires getCustCertificate.
                XmlDocument certCheck = GetCertificatesAndBank(ref certificates,
                                                                ref bankCer,
                                                                ref custCer,
                                                                ref bankCentral,
                                                                erpSystem,
                                                                erpVersion,
                                                                countryCode,
                                                                mainRegistrationNumber,
                                                                functionIdentification,
                                                                false);

                // A non-null result is an error document, for example "1" for no certificates
                // document or "2" for a bank certificate missing from the store, and is returned
                // before any key is generated.
                if (certCheck != null)
                {
                    return certCheck;
                }
                else
                {
                    // Certificate creation
                    RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
                    // A fresh 2048-bit RSA key pair is generated with BouncyCastle, seeded through
                    // CryptoApiRandomGenerator; its private half is later imported into a
                    // machine-level key container for the issued certificate.
                    generator.Init(new KeyGenerationParameters(new SecureRandom(new CryptoApiRandomGenerator()), 2048));
                    AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();

                    // Get the name (functionidentification+@+activationcode)
                    System.Collections.IDictionary attrs = new System.Collections.Hashtable();
                    // The subject CN joins the function identification and the activation code
                    // with '@': function identification "F1" and code "AB12" give CN "F1@AB12".
                    // Renewal uses the function identification alone.
                    attrs[X509Name.CN] = functionIdentification + "@" + activationCode;
                    ArrayList ord = new ArrayList();
                    ord.Add(X509Name.CN);
                    // The ordering list fixes the RDN order of the name; with a single CN it just
                    // tells X509Name which entry of the table to use.
                    X509Name name = new X509Name(ord, attrs);


                    //Activation Request
                    activationAgreement agreement = new activationAgreement();
                    // The CSR is the DER encoding from GeneratePKCS10CertificationRequest, holding
                    // the new public key and signed with the matching private key; it is kept as
                    // raw bytes and base64-encoded only when the body is built.
                    byte[] certReq = GeneratePKCS10CertificationRequest(name, pair.Private, pair.Public);
                    agreement.certificateRequest = certReq;
                    // The activation code is sent as its UTF-8 bytes, which BuildActivationSoap
                    // base64-encodes: "AB12" becomes "QUIxMg==".
                    agreement.activationCode = Encoding.UTF8.GetBytes(activationCode);

                    // Header fields mirror the caller's arguments; unlike the ServiceHeader used
                    // by the other calls, this header has no format field.
                    ActivationHeader header = new ActivationHeader();
                    header.createDateTime = creationTime;
                    header.endToEndMessageId = endToEndMessageId;
                    header.erpInformation = new erpInformation() { erpsystem = erpSystem, erpversion = erpVersion };
                    header.organisationIdentification = new organisationIdentification()
                    {
                        isoCountryCode = countryCode,
                        mainRegistrationNumber = mainRegistrationNumber
                    };

                    header.functionIdentification = functionIdentification;

                    // The activation body is encrypted to the bank certificate but not signed,
                    // since custCer is still null and no customer private key exists yet; SignXml
                    // is never called on this path.
                    XmlDocument soapDoc = BuildActivationSoap(bankCer, agreement, header);

                    Uri soapUrl = new Uri(this.endPoint);
                    // CreateRequest writes the whole body before returning; GetResponse below then
                    // yields the reply.
                    var httpSoapRequest = CreateRequest(soapUrl, "activateServiceAgreement", soapDoc);

                    try
                    {
                        // HttpWebRequest.GetResponse throws a WebException for HTTP error
                        // statuses, so a fault delivered with such a status reaches the catch
                        // below with the WebException message rather than through the Fault check.
                        var response = httpSoapRequest.GetResponse();

                        // PreserveWhitespace keeps the response's text nodes exactly as received;
                        // signature digests cover the original whitespace, so dropping it would
                        // make verification fail.
                        XmlDocument xmlDocResponse = new XmlDocument { PreserveWhitespace = true };
                        xmlDocResponse.Load(response.GetResponseStream());
                        response.Close();

                        // Got a reponse, check if it's an error
                        XmlElement soapFault = (XmlElement)xmlDocResponse.SelectNodes(".//*[contains(name(),'Fault')]")[0];

                        // Then return with errormessage
                        if (soapFault != null) { return CreateErrorMessage_NET(soapFault.InnerText, null); };

                        // Used for validation below
                        XmlNodeList signatureListResponse = null;

                        // Where the signature sits depends on the bank central: for "BEC" it is
                        // matched by the exact name ds:Signature, for "SDC" and "BD" by any
                        // element whose name contains "Signature", taking the first in document
                        // order, which is the Signature element ahead of its SignatureMethod and
                        // SignatureValue children.
                        switch (bankCentral)
                        {
                            case "BEC":
                                signatureListResponse = xmlDocResponse.GetElementsByTagName("ds:Signature");
                                break;
                            case "SDC":
                            case "BD":
                                signatureListResponse = xmlDocResponse.SelectNodes(".//*[contains(name(),'Signature')]");
                                break;
                            default:
                                // Any other bank central, including an empty one from an
                                // incomplete certificates document, ends the call with the error
                                // message "8" through the catch below.
                                throw new Exception("8");
                        }

                        //Time to add RSA-SHA256 in the DotNet
                        CryptoConfig.AddAlgorithm(typeof(System.Deployment.Internal.CodeSigning.RSAPKCS1SHA256SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");

                        //Verify signature for request
                        SignedXmlWithId signedXml = new SignedXmlWithId(xmlDocResponse);
                        // The signature element is loaded into a verifier built on the whole
                        // response, so its references resolve anywhere in the document, including
                        // wsu:Id attributes through SignedXmlWithId.
                        signedXml.LoadXml((XmlElement)signatureListResponse[0]);

                        // The signature is checked against the bank certificate found in the
                        // store, not against any key carried in the signature; a mismatch returns
                        // error "3" without touching the store.
                        if (signedXml.CheckSignature(bankCer.PublicKey.Key))
                        {
                            // The issued certificate is the base64 text of the first element named
                            // like "content" under the first element named like
                            // "corporateMessage"; names are matched by substring, so any prefix
                            // works.
                            XmlElement contentElement = (XmlElement)((XmlElement)xmlDocResponse.SelectNodes(".//*[contains(name(),'corporateMessage')]")[0]).SelectNodes(".//*[contains(name(),'content')]")[0];
                            string certString = Encoding.UTF8.GetString(Convert.FromBase64String(contentElement.InnerText));

                            // Regex to make sure all certificats are put in the store
                            string regex = "-{5}BEGIN CERTIFICATE-{5}\\s+([^-]+)-{5}END CERTIFICATE-{5}";
                            var matches = System.Text.RegularExpressions.Regex.Matches(certString, regex);
                            X509Certificate2 rootCer = null;

                            // Same convention as for the bank certificate: with two PEM blocks the
                            // first is a root and the second the customer certificate; otherwise
                            // the decoded content bytes are taken as one certificate.
                            if (matches.Count == 2)
                            {
                                string custCertPem = matches[1].Value;
                                // The private key is attached separately below, because the issued
                                // certificate text carries only the public part.
                                custCer = new X509Certificate2(
                                                Encoding.UTF8.GetBytes(custCertPem),
                                                password,
                                                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                                string rootCertPem = matches[0].Value;
                                rootCer = new X509Certificate2(
                                                Encoding.UTF8.GetBytes(rootCertPem),
                                                password,
                                                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                            }

                            else
                            {
                                custCer = new X509Certificate2(
                                                Convert.FromBase64String(contentElement.InnerText),
                                                password,
                                                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                            }

                            // The generated private key is imported into a new machine-store key
                            // container with a random name as an exchange key, so that
                            // it is usable both for decrypting and signing. The container outlives
                            // this process, so each activation or renewal leaves one behind.
                            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(new CspParameters()
                            {
                                // Generate random container name and set machine store flag
                                KeyContainerName = Guid.NewGuid().ToString(),
                                KeyNumber = (int)KeyNumber.Exchange,
                                Flags = CspProviderFlags.UseMachineKeyStore
                            });
                            // The BouncyCastle private key is converted to RSAParameters and
                            // imported into that container; RsaKeyPairGenerator produces CRT-form
                            // keys, which is the type the 'as' cast expects.
                            rsa.ImportParameters(Org.BouncyCastle.Security.DotNetUtilities.ToRSAParameters(pair.Private as Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters));

                            // Add private key to cert
                            custCer.PrivateKey = rsa;
                            // Open store and add cert
                            X509Store storeMy = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                            // Setting PrivateKey just above links the issued certificate to the
                            // container before it is added, so the store entry has a usable
                            // private key; GetDecryptedString and SignXml later read it through
                            // PrivateKey.
                            storeMy.Open(OpenFlags.ReadWrite);

                            storeMy.Add(custCer);
                            // The root, when present, is added after the customer certificate into
                            // the same personal store.
                            if (rootCer != null) { storeMy.Add(rootCer); }

                            storeMy.Close();
                        }
                        else
                        {
                            // Error "3" means the activation response signature did not verify
                            // against the bank certificate; no key or certificate has been stored
                            // at this point.
                            return CreateErrorMessage_NET("3", null);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Network, parsing and store failures inside the exchange all become error
                        // documents here; the customer serial below is written only on success.
                        return CreateErrorMessage_NET(ex.Message, ex);
                    }


                }

                // Add cert serial number to outgoing certificates
                ((XmlElement)certificates.GetElementsByTagName("custcertificate")[0]).InnerText = custCer.SerialNumber;
                // The serial is written into certificates, which is the caller's document unless
                // the bank-certificate check replaced it with a fresh one, and that document is
                // what is returned.
                return certificates;

            }
            catch (Exception e)
            {
                return CreateErrorMessage_NET(e.Message, e);
            }
        }

        /// <summary>
        /// Renews the certificate.
        /// </summary>
        /// <param name="certificates">Certificates.</param>
        /// <param name="format">Format.</param>
        /// <param name="creationTime">Creation time.</param>
        /// <param name="endToEndMessageId">End to end message identifier.</param>
        /// <param name="erpSystem">Erp system.</param>
        /// <param name="erpVersion">Erp version.</param>
        /// <param name="countryCode">Country code.</param>
        /// <param name="mainRegistrationNumber">Main registration number.</param>
        /// <param name="functionIdentification">Function identification.</param>
        /// <param name="password">Password.</param>
        public XmlDocument RenewCertificate(ref XmlDocument certificates, string format, DateTime creationTime, string endToEndMessageId,
                                         string erpSystem, string erpVersion, string countryCode, string mainRegistrationNumber,
                                         string functionIdentification, string password)
        {
            // The certificate lookup below runs before the try block, so exceptions it raises
            // reach the caller directly instead of becoming error documents.
            X509Certificate2 bankCer = null;
            X509Certificate2 custCer = null;

            string bankCentral = string.Empty;

            // getCustCertificate true requires the current customer certificate, whose key signs
            // the request and later decrypts the reply; checkCustExpiry false lets a certificate
            // within 90 days of expiry through, the case TransferPayment and GetMethod reject with
            // "9".
            XmlDocument certCheck = GetCertificatesAndBank(ref certificates,
                                                            ref bankCer,
                                                            ref custCer,
                                                            ref bankCentral,
                                                            erpSystem,
                                                            erpVersion,
                                                            countryCode,
                                                            mainRegistrationNumber,
                                                            functionIdentification,
                                                            true,
                                                            false);
            if (certCheck != null)
            {
                return certCheck;
            }

            // Certificate creation
            RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(new CryptoApiRandomGenerator()), 2048));
            AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();

            // Get the name (functionidentification)
            System.Collections.IDictionary attrs = new System.Collections.Hashtable();
            // Unlike activation, the renewal CN is the function identification alone, with no
            // activation code appended.
            attrs[X509Name.CN] = functionIdentification;
            ArrayList ord = new ArrayList();
            ord.Add(X509Name.CN);
            X509Name name = new X509Name(ord, attrs);

            // The CSR carries the new key pair; the old customer key is only used to sign the
            // request and decrypt the reply.
            byte[] certReq = GeneratePKCS10CertificationRequest(name, pair.Private, pair.Public);

            // The service header carries format and the caller's endToEndMessageId unchanged,
            // unlike status requests, which replace the id.
            ServiceHeader header = CreateServiceHeader(mainRegistrationNumber, countryCode, functionIdentification, erpSystem,
                erpVersion, format, endToEndMessageId, creationTime);

            // The bank certificate encrypts and the current customer certificate signs;
            // bankCentral adds a namespace declaration for "SDC" and chooses the signature prefix.
            XmlDocument soapDoc = BuildRenewCertificateSoap(bankCer, custCer, certReq, header, bankCentral);

            Uri soapUrl = new Uri(this.endPoint + "/renewCustomerCertificate");
            var httpSoapRequest = CreateRequest(soapUrl, "renewCustomerCertificate", soapDoc);

            try
            {
                var response = httpSoapRequest.GetResponse();

                XmlDocument xmlDocResponse = new XmlDocument { PreserveWhitespace = true };
                xmlDocResponse.Load(response.GetResponseStream());
                response.Close();

                // The first element whose name contains "Fault" marks a SOAP fault; its InnerText,
                // all descendant text joined, becomes the error message.
                XmlElement soapFault = (XmlElement)xmlDocResponse.SelectNodes(".//*[contains(name(),'Fault')]")[0];

                if (soapFault != null) { return CreateErrorMessage_NET(soapFault.InnerText, null); };

                //Time to add RSA-SHA256 in the DotNet
                CryptoConfig.AddAlgorithm(typeof(System.Deployment.Internal.CodeSigning.RSAPKCS1SHA256SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");

                // The first element whose name contains "EncryptedKey" holds the wrapped AES key
                // and the reference to the certificate it was wrapped for.
                XmlElement xmlElementResponse = (XmlElement)xmlDocResponse.SelectNodes(".//*[contains(name(),'EncryptedKey')]")[0];

                // GetCipherCert returns the element holding the base64 certificate the bank
                // encrypted to; its serial is what GetDecryptedString searches the personal store
                // for to find the matching private key.
                X509Certificate2 cipherCert = new X509Certificate2(Convert.FromBase64String(
                    GetCipherCert(xmlDocResponse, xmlElementResponse, bankCentral).InnerText));

                if (cipherCert != null)
                {
                    X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    // GetDecryptedString opens the store itself; it is closed here once the
                    // plaintext is out.
                    string decryptedString = GetDecryptedString(store, cipherCert, xmlElementResponse, xmlDocResponse);
                    store.Close();

                    // A null or empty result, which includes the case where no stored certificate
                    // matches the serial, ends in error "3" through the catch below.
                    if (!string.IsNullOrEmpty(decryptedString))
                    {
                        // Everything before the response element is cut off. If the element is
                        // missing, IndexOf returns -1 and Substring throws, which the catch turns
                        // into an error document. The element must declare its own bc prefix, or
                        // LoadXml below fails.
                        decryptedString = decryptedString.Substring(
                            decryptedString.IndexOf("<bc:renewCustomerCertificateResponse"));

                        XmlDocument renewResponse = new XmlDocument();
                        renewResponse.LoadXml(decryptedString);

                        XmlNodeList signatureListResponse = null;

                        // For "BEC" the signature is searched in the decrypted payload, for "SDC"
                        // and "BD" in the outer envelope; any other value throws "8".
                        GetSignatureNodeList(ref signatureListResponse, bankCentral, xmlDocResponse, renewResponse);

                        //Verify signature for request
                        SignedXmlWithId signedXml = new SignedXmlWithId((XmlElement)signatureListResponse[0]);
                        // The verifier is built on the signature element itself, so references
                        // resolve within that element's owner document, the payload or the
                        // envelope depending on the branch above.
                        signedXml.LoadXml((XmlElement)signatureListResponse[0]);

                        // A failed check against the bank certificate's public key returns error
                        // "5" before any certificate is stored.
                        if (!signedXml.CheckSignature(bankCer.PublicKey.Key))
                        {
                            return CreateErrorMessage_NET("5", null);
                        }

                        // The renewed certificate is read from the decrypted response, not the
                        // envelope, with the same substring name matching as activation.
                        XmlElement contentElement = (XmlElement)((XmlElement)renewResponse.SelectNodes(".//*[contains(name(),'corporateMessage')]")[0]).SelectNodes(".//*[contains(name(),'content')]")[0];
                        string certString = Encoding.UTF8.GetString(Convert.FromBase64String(contentElement.InnerText));

                        // Regex to make sure all certificats are put in the store
                        string regex = "-{5}BEGIN CERTIFICATE-{5}\\s+([^-]+)-{5}END CERTIFICATE-{5}";
                        var matches = System.Text.RegularExpressions.Regex.Matches(certString, regex);

                        // With two PEM blocks only the second, the customer certificate, is used;
                        // unlike activation, the root block is not stored here.
                        if (matches.Count == 2)
                        {
                            string custCertPem = matches[1].Value;
                            custCer = new X509Certificate2(
                                            Encoding.UTF8.GetBytes(custCertPem),
                                            password,
                                            X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                        }

                        else
                        {
                            custCer = new X509Certificate2(
                                            Convert.FromBase64String(contentElement.InnerText),
                                            password,
                                            X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                        }

                        RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(new CspParameters()
                        {
                            // Generate random container name and set machine store flag
                            KeyContainerName = Guid.NewGuid().ToString(),
                            KeyNumber = (int)KeyNumber.Exchange,
                            Flags = CspProviderFlags.UseMachineKeyStore
                        });
                        // The newly generated key, not the old one, is imported, matching the
                        // public key in the CSR the bank has just signed.
                        rsa.ImportParameters(Org.BouncyCastle.Security.DotNetUtilities.ToRSAParameters(pair.Private as Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters));

                        // Add private key to cert
                        custCer.PrivateKey = rsa;

                        // Open store and add cert
                        store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                        // The renewed certificate is added next to the old one, which stays in the
                        // store; only the serial in the certificates document decides which one
                        // later calls use.
                        store.Open(OpenFlags.ReadWrite);
                        store.Add(custCer);
                        store.Close();
                    }
                    else
                    {
                        throw new Exception("3");
                    }
                }

                // Add cert serial number to outgoing certificates
                ((XmlElement)certificates.GetElementsByTagName("custcertificate")[0]).InnerText = custCer.SerialNumber;
                // Only custcertificate changes here; bankcertificate already holds whatever
                // GetCertificatesAndBank left there, including the serial of a refreshed bank
                // certificate, and both reach the caller through ref.
                return certificates;
            }
            catch (Exception ex)
            {
                return CreateErrorMessage_NET(ex.Message, ex);
            }
        }

        /// <summary>
        /// Transfers the payment.
        /// </summary>
        /// <param name="certificates">Certificates.</param>
        /// <param name="payment">XmlDocument wiith all payments</param>
        /// <param name="format">Format.</param>
        /// <param name="creationTime">Creation time.</param>
        /// <param name="endToEndMessageId">End to end message identifier.</param>
        /// <param name="erpSystem">Erp system.</param>
        /// <param name="erpVersion">Erp version.</param>
        /// <param name="countryCode">Country code.</param>
        /// <param name="mainRegistrationNumber">Main registration number.</param>
        /// <param name="functionIdentification">Function identification.</param>
        public XmlDocument TransferPayment(ref XmlDocument certificates, XmlDocument payment, string format, DateTime creationTime, string endToEndMessageId,
                                           string erpSystem, string erpVersion, string countryCode, string mainRegistrationNumber,
                                           string functionIdentification)
        {
            try
            {
                X509Certificate2 bankCer = null;
                X509Certificate2 custCer = null;
                string bankCentral = string.Empty;
                // Defaults apply: both certificates must be in the store, and a customer
                // certificate expiring within 90 days yields error "9", so transfers stop until
                // the certificate is renewed.
                XmlDocument certCheck = GetCertificatesAndBank(ref certificates, ref bankCer, ref custCer, ref bankCentral, erpSystem, erpVersion, countryCode, mainRegistrationNumber, functionIdentification);

                if (certCheck != null)
                {
                    return certCheck;
                }

                byte[] bytePaym = null;

                using (MemoryStream ms = new MemoryStream())
                {
                    // The payment is written as UTF-8 without a byte-order mark, so the bytes
                    // start with the XML text itself before they are compressed.
                    XmlTextWriter writer = new XmlTextWriter(ms, new UTF8Encoding(false));
                    payment.Save(writer);
                    bytePaym = ms.ToArray();
                }

                XmlDocument transferResponse = new XmlDocument();
                paymentMessage payMessage = new paymentMessage();
                payMessage.format = format;
                // The message declares itself gzip-compressed with the flag "1"; Compress produces
                // the gzip bytes that BuildTransferSoap base64-encodes into the content element.
                payMessage.mimeType = "text/xml";
                payMessage.compressed = "1";
                payMessage.content = Compress(bytePaym);

                ServiceHeader header = CreateServiceHeader(mainRegistrationNumber, countryCode, functionIdentification, erpSystem,
                    erpVersion, format, endToEndMessageId, creationTime);

                // paymentMessage is signed with the customer key, wrapped in transferPayment and
                // encrypted to the bank certificate, and the envelope is then signed again over
                // service header and body.
                XmlDocument soapDoc = BuildTransferSoap(bankCer, custCer, payMessage, header, bankCentral);

                Uri soapUrl = new Uri(this.endPoint);

                // Disable cache
                HttpWebRequest.DefaultCachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);

                // The cache policy assigned just above is static on HttpWebRequest, so it applies
                // to every later request in the process, not only this transfer.
                var httpSoapRequest = CreateRequest(soapUrl, "transferPayment", soapDoc);

                try
                {
                    var response = httpSoapRequest.GetResponse();

                    XmlDocument xmlDocResponse = new XmlDocument { PreserveWhitespace = true };
                    xmlDocResponse.Load(response.GetResponseStream());
                    response.Close();

                    XmlElement soapFault = (XmlElement)xmlDocResponse.SelectNodes(".//*[contains(name(),'Fault')]")[0];

                    if (soapFault != null) { return CreateErrorMessage_NET(soapFault.InnerText, null); };

                    //Time to add RSA-SHA256 in the DotNet
                    CryptoConfig.AddAlgorithm(typeof(System.Deployment.Internal.CodeSigning.RSAPKCS1SHA256SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");

                    XmlElement xmlElementResponse = (XmlElement)xmlDocResponse.SelectNodes(".//*[contains(name(),'EncryptedKey')]")[0];

                    X509Certificate2 cipherCert = new X509Certificate2(Convert.FromBase64String(
                        GetCipherCert(xmlDocResponse, xmlElementResponse, bankCentral).InnerText));

                    if (cipherCert != null)
                    {
                        X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                        string decryptedString = GetDecryptedString(store, cipherCert, xmlElementResponse, xmlDocResponse);
                        store.Close();

                        if (!string.IsNullOrEmpty(decryptedString))
                        {
                            // The response element name carries a "bc:" prefix for every bank
                            // central except "SDC", whose reply uses the unprefixed name; the
                            // search string must match the plaintext exactly.
                            if (bankCentral != "SDC")
                            {
                                decryptedString = decryptedString.Substring(
                            decryptedString.IndexOf("<bc:transferPaymentResponse"));
                            }
                            else
                            {
                                decryptedString = decryptedString.Substring(
                            decryptedString.IndexOf("<transferPaymentResponse"));
                            }

                            // transferResponse first holds the whole decrypted response so that,
                            // for "BEC", the signature can be found inside it.
                            transferResponse.LoadXml(decryptedString);

                            XmlNodeList signatureListResponse = null;

                            GetSignatureNodeList(ref signatureListResponse, bankCentral, xmlDocResponse, transferResponse);

                            //Verify signature for request
                            SignedXmlWithId signedXml = new SignedXmlWithId((XmlElement)signatureListResponse[0]);
                            signedXml.LoadXml((XmlElement)signatureListResponse[0]);

                            // Error "5" is returned when the bank signature does not verify, so
                            // unverified content never reaches the caller.
                            if (!signedXml.CheckSignature(bankCer.PublicKey.Key))
                            {
                                return CreateErrorMessage_NET("5", null);
                            }

                            // On success the document is replaced by one holding only the first
                            // element whose name contains "paymentResponse", so callers get that
                            // element as the root.
                            XmlElement paymentResponse = (XmlElement)transferResponse.SelectNodes(".//*[contains(name(),'paymentResponse')]")[0];
                            transferResponse = new XmlDocument();
                            transferResponse.LoadXml(paymentResponse.OuterXml);
                        }
                        else
                        {
                            // Error "3" when the response could not be decrypted, including when
                            // no stored certificate matches the one the bank encrypted to.
                            throw new Exception("3");
                        }
                    }
                }
                catch (Exception ex)
                {
                    return CreateErrorMessage_NET(ex.Message, ex);
                }

                // The paymentResponse document on success; every failure path above has already
                // returned an error document.
                return transferResponse;
            }
            catch (Exception ex)
            {
                return CreateErrorMessage_NET(ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets the method.
        /// </summary>
        /// <param name="certificates">Certificates.</param>
        /// <param name="getType">Get type.</param>
        /// <param name="format">Format.</param>
        /// <param name="creationTime">Creation time.</param>
        /// <param name="endToEndMessageId">End to end message identifier.</param>
        /// <param name="erpSystem">Erp system.</param>
        /// <param name="erpVersion">Erp version.</param>
        /// <param name="countryCode">Country code.</param>
        /// <param name="mainRegistrationNumber">Main registration number.</param>
        /// <param name="functionIdentification">Function identification.</param>
        public XmlDocument GetMethod(ref XmlDocument certificates, string getType, string format, DateTime creationTime,
                                     string endToEndMessageId, string erpSystem, string erpVersion, string countryCode,
                                     string mainRegistrationNumber, string functionIdentification)
        {
            try
            {
                X509Certificate2 bankCer = null;
                X509Certificate2 custCer = null;
                XmlDocument currentStatus = new XmlDocument();
                string bankCentral = string.Empty;

                // Both certificates are required and a near-expiry customer certificate stops the
                // call with "9", as for transfers.
                XmlDocument certCheck = GetCertificatesAndBank(ref certificates, ref bankCer, ref custCer, ref bankCentral,
                                                                erpSystem, erpVersion, countryCode,
                                                                mainRegistrationNumber, functionIdentification);

                if (certCheck != null)
                {
                    return certCheck;
                }

                // The header's endToEndMessageId is not what goes on the wire: BuildGetSoap writes
                // a new 30-character id for every request in the loop.
                ServiceHeader header = CreateServiceHeader(mainRegistrationNumber, countryCode, functionIdentification, erpSystem,
                    erpVersion, format, endToEndMessageId, creationTime);

                bool continueStatus = true;
                XmlDocument statuses = CreateStatusXml();
                while (continueStatus)
                {
                    currentStatus = GetStatus(custCer, bankCer, header, getType, bankCentral, ref continueStatus);
                    AddStatus(currentStatus, ref statuses);
                }

                return statuses;

            }
            catch (Exception e)
            {
                return CreateErrorMessage_NET(e.Message, e);
            }
        }

        /// <summary>
        /// General method for all get methods (GetStatus and GetFileStatus)
        /// </summary>
        /// <param name="custCer">The current customer certificate</param>
        /// <param name="bankCer">The current bank certificate</param>
        /// <param name="header">The ServiceHeader - Contains information for identification</param>
        /// <param name="getType">The type of status (GetStatus,GetFileStatus)</param>
        /// <param name="bankCentral">Name of bank central</param>
        /// <param name="continueStatus">Determine whether to continue getting statuses or not</param>
        /// <returns>The current status</returns>
        private XmlDocument GetStatus(X509Certificate2 custCer, X509Certificate2 bankCer, ServiceHeader header,
                                      string getType, string bankCentral, ref bool continueStatus)
        {
            try
            {
                XmlDocument statusReturn = new XmlDocument();
                // Status requests are signed but not encrypted; the body is an empty element named
                // after getType.
                XmlDocument soapDoc = BuildGetSoap(custCer, header, getType, bankCentral);

                Uri soapUrl = new Uri(this.endPoint);
                // getType also names the SOAP action: "GetStatus" is sent as
                // "urn:CorporateService:GetStatus" in quotes.
                var httpSoapRequest = CreateRequest(soapUrl, getType, soapDoc);

                try
                {
                    var response = httpSoapRequest.GetResponse();

                    XmlDocument xmlDocResponse = new XmlDocument { PreserveWhitespace = true };
                    xmlDocResponse.Load(response.GetResponseStream());
                    response.Close();

                    XmlElement soapFault = (XmlElement)xmlDocResponse.SelectNodes(".//*[contains(name(),'Fault')]")[0];

                    // A fault clears continueStatus so GetMethod's loop ends with this error as
                    // its last entry.
                    if (soapFault != null)
                    {
                        continueStatus = false;
                        return CreateErrorMessage_NET(soapFault.InnerText, null);
                    };

                    //Time to add RSA-SHA256 in the DotNet
                    CryptoConfig.AddAlgorithm(typeof(System.Deployment.Internal.CodeSigning.RSAPKCS1SHA256SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");

                    XmlElement xmlElementResponse = (XmlElement)xmlDocResponse.SelectNodes(".//*[contains(name(),'EncryptedKey')]")[0];

                    X509Certificate2 cipherCert = new X509Certificate2(Convert.FromBase64String(
                        GetCipherCert(xmlDocResponse, xmlElementResponse, bankCentral).InnerText));

                    if (cipherCert != null)
                    {
                        X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                        string decryptedString = GetDecryptedString(store, cipherCert, xmlElementResponse, xmlDocResponse);
                        store.Close();

                        if (!string.IsNullOrEmpty(decryptedString))
                        {
                            // The response element is getType plus "Response": "GetStatus" makes
                            // the search string "<bc:GetStatusResponse", or "<GetStatusResponse"
                            // for "SDC".
                            string bankXmlString = getType + "Response";
                            if (bankCentral != "SDC")
                            {
                                decryptedString = decryptedString.Substring(
                            decryptedString.IndexOf("<bc:" + bankXmlString));
                            }
                            else
                            {
                                decryptedString = decryptedString.Substring(
                           decryptedString.IndexOf("<" + bankXmlString));
                            }

                            XmlDocument decryptedResponse = new XmlDocument();
                            decryptedResponse.LoadXml(decryptedString);

                            // Unlike transfer and renewal, the signature here is always taken from
                            // the decrypted payload, whatever the bank central.
                            XmlNodeList signatureListResponse = decryptedResponse.SelectNodes(".//*[contains(name(),'Signature')]");

                            //Verify signature for request
                            SignedXmlWithId signedXml = new SignedXmlWithId(decryptedResponse);
                            signedXml.LoadXml((XmlElement)signatureListResponse[0]);

                            // A status signature that fails verification throws "6", which the
                            // catch turns into an error that stops the loop.
                            if (!signedXml.CheckSignature(bankCer.PublicKey.Key))
                            {
                                throw new Exception("6");
                            }

                            // The response element is matched by substring of its name, so the
                            // first element whose name contains, for example, "GetStatusResponse"
                            // is used whatever its prefix.
                            XmlElement result = (XmlElement)decryptedResponse.SelectNodes(".//*[contains(name(),'" + bankXmlString + "')]")[0];
                            XmlElement compressed = (XmlElement)result.SelectNodes(".//*[contains(name(),'compressed')]")[0];
                            XmlElement hasMoreMessages = (XmlElement)result.SelectNodes(".//*[contains(name(),'severalMessages')]")[0];
                            // severalMessages decides whether GetMethod asks again.
                            // Convert.ToBoolean accepts only "true" or "false" in any letter case,
                            // so a value such as "1" throws and ends the loop with an error.
                            continueStatus = Convert.ToBoolean(hasMoreMessages.InnerText);
                            // compressed is numeric text: "1" converts to 1 and then to true, "0"
                            // to false; non-numeric text throws a FormatException.
                            bool compress = Convert.ToBoolean(Convert.ToInt32(compressed.InnerText));
                            string statusResponse = string.Empty;

                            XmlElement contentElement = (XmlElement)result.SelectNodes(".//*[contains(name(),'content')]")[0];
                            // A reply without a content element is reported as a message rather
                            // than an error and does not stop the loop by itself; only
                            // severalMessages does that.
                            if (contentElement != null)
                            {
                                if (compress)
                                {
                                    // Compressed content is base64 text of a gzip stream, decoded,
                                    // decompressed and read as UTF-8 XML.
                                    statusResponse = Encoding.UTF8.GetString(DeCompress(Convert.FromBase64String(contentElement.InnerText)));
                                    // An empty decompressed result gets the message structure used
                                    // for empty replies; other failures, such as malformed gzip,
                                    // throw and end the loop.
                                    if (string.IsNullOrEmpty(statusResponse))
                                    {
                                        XmlElement message = statusReturn.CreateElement("message");
                                        message.SetAttribute("endtoendid", this.internalEndToEndId);
                                        // SetAttribute tags the outer element, and InnerXml puts a
                                        // second message element with the same id and the text
                                        // inside it, giving <message endtoendid=X><message
                                        // endtoendid=X>text</message></message>; AddStatus later
                                        // keeps only the inner one.
                                        message.InnerXml = "<message endtoendid=\"" + this.internalEndToEndId + "\">Content recieved, but was unable to decompress</message>";
                                        statusReturn.AppendChild(message);
                                    }
                                    else
                                    {
                                        // The decompressed text must be one well-formed XML
                                        // document; otherwise LoadXml throws and the status
                                        // becomes an error that stops the loop.
                                        statusReturn.LoadXml(statusResponse);
                                    }
                                    // Compressed replies return here at once; the uncompressed
                                    // branch falls through to the return after the outer blocks.
                                    return statusReturn;
                                }
                                else
                                {
                                    // Uncompressed content is still base64 text, decoded to UTF-8
                                    // before loading.
                                    statusResponse = Encoding.UTF8.GetString(Convert.FromBase64String(contentElement.InnerText));
                                    if (!string.IsNullOrEmpty(statusResponse))
                                    {
                                        statusReturn.LoadXml(statusResponse);
                                    }
                                    else
                                    {
                                        XmlElement message = statusReturn.CreateElement("message");
                                        message.SetAttribute("endtoendid", this.internalEndToEndId);
                                        message.InnerXml = "<message endtoendid=\"" + this.internalEndToEndId + "\">No status available at this time</message>";
                                        statusReturn.AppendChild(message);
                                    }
                                }
                            }
                            else
                            {
                                XmlElement message = statusReturn.CreateElement("message");
                                message.SetAttribute("endtoendid", this.internalEndToEndId);
                                message.InnerXml = "<message endtoendid=\"" + this.internalEndToEndId + "\">No status available at this time</message>";
                                statusReturn.AppendChild(message);
                            }
                        }
                        else
                        {
                            // Error "5" marks a reply that could not be decrypted with any stored
                            // key.
                            throw new Exception("5");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the exchange clears continueStatus, so one bad reply ends
                    // GetMethod's loop instead of repeating the request.
                    continueStatus = false;
                    return CreateErrorMessage_NET(ex.Message, ex);
                }

                return statusReturn;
            }
            catch (Exception ex)
            {
                continueStatus = false;
                return CreateErrorMessage_NET(ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets the decryped string.
        /// </summary>
        /// <returns>The decryped string.</returns>
        /// <param name="store">The X509Store containing the key</param>
        /// <param name="linkedCert">The certificate the key is linked to</param>
        /// <param name="encryptKey">The encrypt key.</param>
        /// <param name="xmlDocResponse">Xml document response.</param>
        private string GetDecryptedString(X509Store store, X509Certificate2 linkedCert, XmlElement encryptKey,
                                          XmlDocument xmlDocResponse)
        {
            // OpenExistingOnly opens the store read-only and fails instead of creating it when it
            // does not exist.
            store.Open(OpenFlags.OpenExistingOnly);
            // validOnly false includes expired or untrusted certificates, so the match depends on
            // the serial alone.
            X509Certificate2Collection col = store.Certificates.Find(X509FindType.FindBySerialNumber,
                linkedCert.SerialNumber, false);
            X509Certificate2 pfxCer = null;

            if (col != null)
            {
                bool found = false;
                // The loop re-checks the exact serial text and keeps the first match only.
                for (int i = 0; i < col.Count && !found; i++)
                {
                    X509Certificate2 tempCer = col[i];
                    if (tempCer.SerialNumber.Equals(linkedCert.SerialNumber))
                    {
                        pfxCer = tempCer;
                        found = true;
                    }
                }

                // The wrapped AES key is the first xenc:CipherValue under the EncryptedKey
                // element; it is unwrapped with the matching certificate's private key using OAEP
                // padding, the same padding DoEncrypt uses for outgoing messages.
                if (pfxCer != null)
                {
                    // KeyInfo
                    byte[] encryptedKey = Convert.FromBase64String(((XmlElement)encryptKey.GetElementsByTagName("xenc:CipherValue")[0]).InnerText);

                    // The content ciphertext is the first xenc:CipherValue under the first
                    // xenc:EncryptedData anywhere in the response; both lookups use exact
                    // qualified names, so the response must use the xenc prefix.
                    string cipherText = ((XmlElement)((XmlElement)xmlDocResponse.GetElementsByTagName("xenc:EncryptedData")[0]).GetElementsByTagName("xenc:CipherValue")[0]).InnerText;

                    // Decrypt symmetric key with private key from our cert
                    byte[] symmetricKey = ((RSACryptoServiceProvider)pfxCer.PrivateKey).Decrypt(encryptedKey, true);

                    // Setup decryption provider
                    Aes aes = Aes.Create();
                    // ISO10126 padding reads only the last byte as the pad length, which fits XML
                    // Encryption's block padding, whose other pad bytes may be arbitrary.
                    aes.Padding = PaddingMode.ISO10126;
                    // KeySize and CBC mode describe the AES-256-CBC content encryption;
                    // CreateDecryptor below is given the unwrapped key explicitly.
                    aes.KeySize = 256;
                    aes.Mode = CipherMode.CBC;
                    byte[] IV = null;
                    using (RNGCryptoServiceProvider rnd = new RNGCryptoServiceProvider())
                    {
                        IV = new byte[16];
                        rnd.GetBytes(IV);
                    }

                    // Decrypt data with symmetric key and passed IV
                    byte[] encryptedData = Convert.FromBase64String(cipherText);
                    // XML Encryption stores the IV as the first 16 bytes of the cipher value, the
                    // layout DoEncrypt's EncryptData also produces. Decrypting the whole value in
                    // CBC turns that first block into 16 bytes of noise and leaves every later
                    // block as the real plaintext, which is why callers cut the decoded string at
                    // the expected response element.
                    byte[] finalDecryptedData = aes.CreateDecryptor(symmetricKey, IV).TransformFinalBlock(encryptedData, 0, encryptedData.Length);
                    string decryptedString = Encoding.UTF8.GetString(finalDecryptedData);

                    return decryptedString;

                }
                else
                {
                    // No stored certificate with that serial: null, which callers turn into error
                    // "3" or "5".
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a service header for get and transfer methods
        /// </summary>
        /// <param name="mainRegistrationNumber">Registration number</param>
        /// <param name="countryCode">Country code</param>
        /// <param name="functionIdentification">Function identification</param>
        /// <param name="erpSystem">ERP system identifier</param>
        /// <param name="erpVersion">ERP system version</param>
        /// <param name="format">Statusresponse format</param>
        /// <param name="endToEndMessageId">Unique nuber for services call</param>
        /// <param name="creationTime">Time of calling the service</param>
        /// <returns>ServiceHeader class</returns>
        private ServiceHeader CreateServiceHeader(string mainRegistrationNumber, string countryCode,
                                                  string functionIdentification, string erpSystem, string erpVersion,
                                                  string format, string endToEndMessageId, DateTime creationTime)
        {
            // Copies the arguments into the generated ServiceHeader type; the SOAP builders read
            // these fields back when they write the serviceHeader element.
            ServiceHeader header = new ServiceHeader
            {
                organisationIdentification = new organisationIdentification
                {
                    mainRegistrationNumber = mainRegistrationNumber,
                    isoCountryCode = countryCode
                },
                functionIdentification = functionIdentification,
                erpInformation = new erpInformation() { erpsystem = erpSystem, erpversion = erpVersion },
                format = format,
                endToEndMessageId = endToEndMessageId,
                createDateTime = creationTime
            };

            return header;
        }

        /// <summary>
        /// Gets the cipher cert.
        /// </summary>
        /// <returns>The cipher cert.</returns>
        /// <param name="xmlDocResponse">Xml document response.</param>
        /// <param name="encryptKey">Encrypt key.</param>
        /// <param name="bankCentral">Bank central.</param>
        private XmlElement GetCipherCert(XmlDocument xmlDocResponse, XmlElement encryptKey, string bankCentral)
        {
            XmlElement cipherCertElement = null;

            // The token holding the encryption certificate is found differently per bank central;
            // the returned element's text must be a base64 DER certificate.
            switch (bankCentral)
            {
                case "BEC":
                case "SDC":
                    {
                        // "BEC" and "SDC" embed the certificate directly in a KeyIdentifier
                        // element inside the EncryptedKey.
                        cipherCertElement = (XmlElement)encryptKey.SelectNodes(".//*[contains(name(),'KeyIdentifier')]")[0];
                        break;
                    }
                case "BD":
                    {
                        // "BD" points from the EncryptedKey to a token elsewhere: a reference URI
                        // "#X509-abc" becomes "X509-abc", and the element whose wsu:Id equals it
                        // is looked up across the whole response.
                        string currentUri = ((XmlElement)encryptKey.GetElementsByTagName("wsse:Reference")[0]).GetAttribute("URI").Replace("#", "");
                        XmlNamespaceManager ns = new XmlNamespaceManager(xmlDocResponse.NameTable);
                        ns.AddNamespace("wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                        string query = String.Format("//*[@wsu:Id='{0}']", currentUri);
                        // SelectSingleNode returns null when no element carries that id; the
                        // caller's InnerText access then throws and the operation ends in an error
                        // document.
                        cipherCertElement = (XmlElement)xmlDocResponse.SelectSingleNode(query, ns);
                        break;
                    }
                default:
                    // Error "8" for any bank central other than the three handled above.
                    throw new Exception("8");
            }

            return cipherCertElement;
        }

        /// <summary>
        /// Chooses where the response signature is searched: inside the decrypted payload for
        /// "BEC", in the outer envelope for "SDC" and "BD". nodeList receives every element whose
        /// name contains "Signature", and callers use the first; any other bank central throws "8".
        /// </summary>
        private void GetSignatureNodeList(ref XmlNodeList nodeList, string bankCentral, XmlDocument xmlDocResponse, XmlDocument decryptedResponse)
        {
            switch (bankCentral)
            {
                case "BEC":
                    {
                        nodeList = decryptedResponse.SelectNodes(".//*[contains(name(),'Signature')]");
                        break;
                    }
                case "SDC":
                case "BD":
                    {
                        nodeList = xmlDocResponse.SelectNodes(".//*[contains(name(),'Signature')]");
                        break;
                    }
                default:
                    throw new Exception("8");
            }
        }

        /// <summary>
        /// Creates a soap request based on supplied url, action and soap document
        /// </summary>
        /// <param name="url">Soap endpoint url</param>
        /// <param name="action">Soap action</param>
        /// <param name="soapMessage">Soap document with header and body</param>
        /// <returns>Soap request ready to be processed through synchronouse method</returns>
        private HttpWebRequest CreateRequest(Uri url, string action, XmlDocument soapMessage)
        {
            // Builds a synchronous POST and writes its body here, so the caller only has to call
            // GetResponse.
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
            httpRequest.Method = "POST";
            httpRequest.ContentType = "text/xml; charset=utf-8";
            // The SOAPAction value is quoted: action "transferPayment" gives
            // "urn:CorporateService:transferPayment" in quotes.
            httpRequest.Headers.Add("SOAPAction", "\"urn:CorporateService:" + action + "\"");

            // "Write" soap with documents but use the smallest character page - 1252, so we dont get 
            // signature errors
            using (StreamWriter writer = new StreamWriter(httpRequest.GetRequestStream(), Encoding.GetEncoding(1252)))
            {
                // Text written here must stay within code page 1252; other characters are replaced
                // during encoding, and the replaced bytes no longer match what was signed.
                writer.Write(soapMessage.OuterXml);
                writer.Flush();
                // Closing the writer also closes the request stream, which completes the body
                // before the caller asks for the response.
                writer.Close();
            }

            return httpRequest;
        }

        /// <summary>
        /// Captures the relevant certificates for requests
        /// </summary>
        /// <param name="certificates">Certificates xml</param>
        /// <param name="bankCer">Bank certificate</param>
        /// <param name="custCer">Customer certificate</param>
        /// <param name="bankCentral"><see cref="BankNameSpaces"/></param>
        /// <param name="erpSystem">ERP system identifier</param>
        /// <param name="erpVersion">ERP system version</param>
        /// <param name="countryCode">Country code</param>
        /// <param name="mainRegistrationNumber">Registration number</param>
        /// <param name="functionIdentification">Function identification</param>
        /// <param name="getCustCertificate">If customer certificate is required</param>
        /// <param name="checkCustExpiry">If a customer certificate expiring within 90 days is an error (not when renewing it)</param>
        /// <returns>The captured certificates</returns>
        private XmlDocument GetCertificatesAndBank(ref XmlDocument certificates, ref X509Certificate2 bankCer, ref X509Certificate2 custCer,
                                                   ref string bankCentral, string erpSystem, string erpVersion, string countryCode,
                                                   string mainRegistrationNumber, string functionIdentification, bool getCustCertificate = true,
                                                   bool checkCustExpiry = true)
        {
            // Returns null when every required certificate was found and is usable, otherwise an
            // error document; the certificates, the bank central and any replacement certificates
            // document come back through the ref parameters.
            string serialBankCertificate = string.Empty;
            string serialCustCertificate = string.Empty;
            if (certificates == null)
            {
                // Error "1": no certificates document at all.
                return CreateErrorMessage_NET("1", null);
            }
            else
            {
                // Missing elements give empty strings; an empty serial never equals a
                // certificate's SerialNumber in the loops below, so an incomplete document
                // surfaces as error "2" or "10" rather than an exception.
                serialBankCertificate = GetBankCertificateSerial(certificates);
                serialCustCertificate = GetCustomerCertificateSerial(certificates);
                bankCentral = GetBankCentralName(certificates);
            }

            // Get certificates from the store so it throws the correct error code
            X509Store storeMy = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            storeMy.Open(OpenFlags.ReadWrite);
            // A copy of the collection is taken while the store is open, so that it stays usable
            // after Close (Mono clears the store's own collection on Close) and both searches run on it.
            X509Certificate2Collection certCol = new X509Certificate2Collection(storeMy.Certificates);

            // Find Bank cert
            X509Certificate2Collection bankCol = certCol.Find(X509FindType.FindBySerialNumber, serialBankCertificate, false);
            // Find matches the serial without checking validity; the loop then keeps the first
            // entry whose SerialNumber equals the stored text exactly.
            if (bankCol != null)
            {
                bool found = false;
                for (int i = 0; i < bankCol.Count && !found; i++)
                {
                    X509Certificate2 tempCer = bankCol[i];
                    if (tempCer.SerialNumber.Equals(serialBankCertificate))
                    {
                        bankCer = tempCer;
                        found = true;
                    }
                }

                // Close the store
                storeMy.Close();

                // If not present, return error
                if (!found)
                {
                    storeMy.Close();

                    // Error "2": the bank certificate named in the document is not in the current
                    // user's personal store.
                    return CreateErrorMessage_NET("2", null);
                }
            }
            else
            {
                storeMy.Close();

                return CreateErrorMessage_NET("2", null);
            }

            // The bank certificate is fetched again when it is close to expiry
            CheckBankCertificate(ref certificates, bankCer, erpSystem, erpVersion, countryCode,
                                mainRegistrationNumber, functionIdentification);


            // Find Customer cert
            X509Certificate2Collection custCol = certCol.Find(X509FindType.FindBySerialNumber, serialCustCertificate, false);
            // The bank-certificate check above may have replaced certificates, but bankCer still
            // holds the certificate found earlier for this call; the new serial takes effect on
            // the next call. The customer search uses the serial read before that check, which the
            // refresh copies over unchanged.
            if (custCol != null)
            {
                bool found = false;
                for (int i = 0; i < custCol.Count && !found; i++)
                {
                    X509Certificate2 tempCer = custCol[i];
                    if (tempCer.SerialNumber.Equals(serialCustCertificate))
                    {
                        custCer = tempCer;
                        found = true;
                    }
                }

                // Close the store
                storeMy.Close();

                // If not present, return error
                if (getCustCertificate && !found)
                {
                    storeMy.Close();
                    // Error "10": a required customer certificate is missing; with
                    // getCustCertificate false, as during activation, a missing one is accepted
                    // and custCer stays null.
                    return CreateErrorMessage_NET("10", null);
                }
            }
            else
            {
                if (getCustCertificate)
                {
                    storeMy.Close();
                    return CreateErrorMessage_NET("10", null);
                }
            }

            // Close store when certificates are in
            storeMy.Close();

            // Checks only needed when we have a customer cert present
            if (getCustCertificate && checkCustExpiry && CheckCustomerCertificate(custCer))
            {
                // Error "9": the customer certificate expires within 90 days; RenewCertificate
                // turns this check off so it can still renew.
                return CreateErrorMessage_NET("9", null);
            }

            return null;
        }


        /// <summary>
        /// When sending back files to bank, bank cert must have been updated within the last 3 month
        /// If not update, get a new bank cert and recreate certificates with the same cust cert (that eventually have been updated)
        /// </summary>
        /// <param name="certificates">Extra certificates</param>
        /// <param name="bankCertificate">The current bankcertificate</param>
        /// <param name="erpSystem">ERP system identifier</param>
        /// <param name="erpVersion">ERP system version</param>
        /// <param name="countryCode">Country code</param>
        /// <param name="mainRegistrationNumber">Registration number</param>
        /// <param name="functionIdentification">Function identification</param>
        private void CheckBankCertificate(ref XmlDocument certificates, X509Certificate2 bankCertificate, string erpSystem,
                                          string erpVersion, string countryCode, string mainRegistrationNumber, string functionIdentification)
        {
            // With NotAfter 30 days ahead, now plus 90 days lies past it, so the bank certificate
            // is fetched again; at 91 days ahead it is kept. An already expired certificate also
            // qualifies.
            if (DateTime.UtcNow.AddDays(90) > bankCertificate.NotAfter.ToUniversalTime())
            {
                // The customer serial is saved first because the replacement document comes back
                // with an empty custcertificate element.
                string customerCertificateSerialNumber = GetCustomerCertificateSerial(certificates);
                // On failure GetBankCertificate returns an <error> document, which has no
                // custcertificate element, so the assignment after this call throws a
                // NullReferenceException.
                certificates = GetBankCertificate(DateTime.UtcNow, Guid.NewGuid().ToString().Substring(0, 35), erpSystem, erpVersion, countryCode,
                                           mainRegistrationNumber, functionIdentification);
                ((XmlElement)certificates.GetElementsByTagName("custcertificate")[0]).InnerText = customerCertificateSerialNumber;
            }
        }
        /// <summary>
        /// True means the customer certificate is due: it expires within 90 days or already has.
        /// NotAfter 30 days ahead returns true, 120 days ahead false.
        /// </summary>
        private bool CheckCustomerCertificate(X509Certificate2 custCertificate)
        {
            if (DateTime.UtcNow.AddDays(90) > custCertificate.NotAfter.ToUniversalTime())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// <para>Build renew certificate soap</para>
        /// <para>It build it based on the requirements for a schema that looks like:</para>
        /// <para>soap:Envelope</para>
        /// <para>  soap:Header</para>
        /// <para>      wsse:Security</para>
        /// <para>          xenc:EncryptedKey</para>
        /// <para>      serviceHeader</para>
        /// <para>      technicalAddress</para>
        /// <para>  soap:Body</para>
        /// <para>      xenc:EncryptedData</para>
        /// </summary>
        /// <param name="encryptCert">Cert used for encrypting</param>
        /// <param name="signCert">Cert used for signing</param>
        /// <param name="certificateRequest">The certificate request</param>
        /// <param name="header">The serviceHeader</param>
        /// <param name="bankCentral">Name of bank central</param>
        /// <returns></returns>
        private XmlDocument BuildRenewCertificateSoap(X509Certificate2 encryptCert, X509Certificate2 signCert, byte[] certificateRequest,
                                                      ServiceHeader header, string bankCentral)
        {
            // The final renewCustomerCertificate element, which needs to be encrypted before sending
            // Remember the namespace attributes
            XmlDocument xmlDocBody = new XmlDocument();
            // The body document's root is renewCustomerCertificate in the schema namespace; it is
            // signed and encrypted on its own before being moved into the envelope.
            XmlElement renewCustomerEle = xmlDocBody.CreateElement("ns:renewCustomerCertificate", "http://bankconnect.dk/schema/2014");
            renewCustomerEle.SetAttribute("xmlns:ns1", "http://bankconnect.dk/schema/2014");

            // Certificate information
            XmlElement certMessEle = xmlDocBody.CreateElement("ns:certificateRequestMessage", "http://bankconnect.dk/schema/2014");

            XmlElement certEle = xmlDocBody.CreateElement("ns:certificateRequest", "http://bankconnect.dk/schema/2014");
            // A lowercase "id" attribute is one SignedXml resolves by default, so the reference
            // "#Sign-..." built in SignContentXml finds this element.
            string certId = "Sign-" + Guid.NewGuid().ToString();
            certEle.SetAttribute("id", certId);
            // The DER CSR is sent as base64 text.
            certEle.InnerText = Convert.ToBase64String(certificateRequest);
            certMessEle.AppendChild(certEle);

            renewCustomerEle.AppendChild(certMessEle);

            xmlDocBody.AppendChild(renewCustomerEle);

            XmlDeclaration xmldecl2 = xmlDocBody.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);
            xmlDocBody.InsertBefore(xmldecl2, xmlDocBody.DocumentElement);

            // The bank certificate's RSA public key wraps the AES session key; the cast requires
            // an RSA key in CryptoServiceProvider form.
            RSACryptoServiceProvider publicKey = (RSACryptoServiceProvider)encryptCert.PublicKey.Key; // The public key that wraps the session key

            // Signing comes first and appends the Signature inside renewCustomerCertificate, so
            // the encryption that follows covers payload and signature together.
            SignContentXml(encryptCert, signCert, certId, ref xmlDocBody, "ns:certificateRequest");

            // DoEncrypt replaces the whole root element with EncryptedData carrying an embedded
            // EncryptedKey; the steps below split those two apart into header and body.
            DoEncrypt(xmlDocBody, "ns:renewCustomerCertificate", "id-" + Guid.NewGuid().ToString().ToUpper(), publicKey, false);

            //Build up main xml document to sign and encrypt
            XmlDocument header_body = new XmlDocument();
            XmlDeclaration xmldecl = header_body.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);
            //Start with the envelope tags. The order is going to be this sequence to follow schema
            //(Soap header) -> (Soap body)
            XmlElement envelopeEle = header_body.CreateElement("soap", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
            // Prefixes declared on the envelope are in scope for every element beneath it,
            // including the signed service header and body.
            envelopeEle.SetAttribute("xmlns:ns", "http://bankconnect.dk/schema/2014");
            envelopeEle.SetAttribute("xmlns:ser", "http://service.bankconnect.dk");
            
            XmlElement soapHeader = header_body.CreateElement("soap", "Header", "http://schemas.xmlsoap.org/soap/envelope/");

            //SoapHeader
            XmlElement wsse = header_body.CreateElement("wsse", "Security", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            wsse.SetAttribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
            // mustUnderstand="1" in the SOAP envelope namespace marks the security header as one
            // the receiver has to process.
            wsse.SetAttribute("mustUnderstand", "http://schemas.xmlsoap.org/soap/envelope/", "1");
            //ServiceHeader
            XmlElement serviceEle = header_body.CreateElement("serviceHeader", "http://bankconnect.dk/schema/2014");
            serviceEle.SetAttribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
            string serviceId = "id-" + Guid.NewGuid().ToString();
            // The wsu:Id on the service header is the first of the two references SignXml signs;
            // SignedXmlWithId resolves it through its wsu:Id fallback.
            serviceEle.SetAttribute("Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", serviceId);
            serviceEle.SetAttribute("xmlns:ns2", "http://www.w3.org/2000/09/xmldsig#");
            serviceEle.SetAttribute("xmlns", "http://bankconnect.dk/schema/2014");

            // Header fields are written in a fixed order: organisation identification
            // (registration number, country code), function identification, ERP information,
            // format, message id and creation time.
            XmlElement orgId = header_body.CreateElement("organisationIdentification", "http://bankconnect.dk/schema/2014");
            XmlElement mainReg = header_body.CreateElement("mainRegistrationNumber", "http://bankconnect.dk/schema/2014");
            mainReg.InnerText = header.organisationIdentification.mainRegistrationNumber;
            orgId.AppendChild(mainReg);
            XmlElement countryCode = header_body.CreateElement("isoCountryCode", "http://bankconnect.dk/schema/2014");
            countryCode.InnerText = header.organisationIdentification.isoCountryCode;
            orgId.AppendChild(countryCode);
            XmlElement funcId = header_body.CreateElement("functionIdentification", "http://bankconnect.dk/schema/2014");
            funcId.InnerText = header.functionIdentification;

            serviceEle.AppendChild(orgId);
            serviceEle.AppendChild(funcId);

            XmlElement erpInfo = header_body.CreateElement("erpInformation", "http://bankconnect.dk/schema/2014");
            XmlElement erpSystem = header_body.CreateElement("erpsystem", "http://bankconnect.dk/schema/2014");
            erpSystem.InnerText = header.erpInformation.erpsystem;
            erpInfo.AppendChild(erpSystem);
            XmlElement erpVersion = header_body.CreateElement("erpversion", "http://bankconnect.dk/schema/2014");
            erpVersion.InnerText = header.erpInformation.erpversion;
            erpInfo.AppendChild(erpVersion);

            serviceEle.AppendChild(erpInfo);

            XmlElement format = header_body.CreateElement("format", "http://bankconnect.dk/schema/2014");
            format.InnerText = header.format;
            serviceEle.AppendChild(format);
            XmlElement endToEnd = header_body.CreateElement("endToEndMessageId", "http://bankconnect.dk/schema/2014");
            endToEnd.InnerText = header.endToEndMessageId;
            serviceEle.AppendChild(endToEnd);
            XmlElement createDate = header_body.CreateElement("createDateTime", "http://bankconnect.dk/schema/2014");
            // Round-trip format "O" gives seven fractional second digits and, for a UTC DateTime,
            // a trailing Z; a Local value gets its offset and an Unspecified one none.
            createDate.InnerText = header.createDateTime.ToString("O");
            serviceEle.AppendChild(createDate);

            //TechnicalAddress
            XmlElement techEle = header_body.CreateElement("ns", "technicalAddress", "http://bankconnect.dk/schema/2014");
            techEle.SetAttribute("xmlns:ns1", "http://bankconnect.dk/schema/2014");

            //SoapBody
            XmlElement soapBody = header_body.CreateElement("soap", "Body", "http://schemas.xmlsoap.org/soap/envelope/");
            soapBody.SetAttribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
            string soapBodyId = "id-" + Guid.NewGuid().ToString();
            // The body's wsu:Id is the second reference SignXml signs.
            soapBody.SetAttribute("Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", soapBodyId);

            //SecurityTokenReference
            XmlElement security = header_body.CreateElement("wsse", "SecurityTokenReference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            XmlElement keyId = header_body.CreateElement("wsse", "KeyIdentifier", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            // KeyIdentifier carries the whole bank certificate as base64 DER, naming the
            // certificate the session key was wrapped for.
            keyId.InnerText = Convert.ToBase64String(encryptCert.Export(X509ContentType.Cert));
            XmlAttribute valueAtt = header_body.CreateAttribute("ValueType");
            valueAtt.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
            keyId.Attributes.Append(valueAtt);
            XmlAttribute encodingAtt = header_body.CreateAttribute("EncodingType");
            encodingAtt.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
            keyId.Attributes.Append(encodingAtt);
            security.AppendChild(keyId);

            // Handle encryptkey
            XmlNode encryptedKeyNode = xmlDocBody.GetElementsByTagName("EncryptedKey")[0];
            // ImportNode copies the EncryptedKey from the body document into the envelope
            // document, since a node cannot be appended to another document directly.
            XmlElement importedKey = (XmlElement)header_body.ImportNode(encryptedKeyNode, true);
            string keyEleId = "EK-" + Guid.NewGuid().ToString().ToUpper();
            importedKey.SetAttribute("Id", keyEleId);
            // The EncryptedKey's second child is its KeyInfo, and the first child there is the
            // KeyName clause DoEncrypt added; it is removed and the security token reference takes
            // its place.
            XmlNode keyInfo = importedKey.ChildNodes[1];
            XmlNode cipherData = keyInfo.ChildNodes[0];
            keyInfo.RemoveChild(cipherData);

            // Fix for SDC (they need these namespace attributes or the verification is not going to work that is done for 
            // the signature of renew certificate
            if (bankCentral == "SDC")
            {
                XmlAttribute dsNamespaceAttribute = header_body.CreateAttribute(@"xmlns:ds");
                dsNamespaceAttribute.Value = @"http://www.w3.org/2000/09/xmldsig#";
                keyInfo.Attributes.Append(dsNamespaceAttribute);
            }

            keyInfo.AppendChild(security);
            // The EncryptedKey, now identified by "EK-...", goes into the Security header.
            wsse.AppendChild(importedKey);

            //EncryptedData
            XmlNode encryptedDataNode = xmlDocBody.GetElementsByTagName("EncryptedData")[0];
            XmlElement importedData = (XmlElement)header_body.ImportNode(encryptedDataNode, true);
            // Inside the copied EncryptedData the embedded EncryptedKey is removed from the first
            // KeyInfo, which is EncryptedData's own, and replaced by a reference to the header
            // copy.
            XmlNode embeddedKey = importedData.GetElementsByTagName("EncryptedKey")[0];
            importedData.GetElementsByTagName("KeyInfo")[0].RemoveChild(embeddedKey);
            XmlElement secondSecurityToken = header_body.CreateElement("wsse", "SecurityTokenReference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            secondSecurityToken.SetAttribute("xmlns:wsse11", "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd");
            secondSecurityToken.SetAttribute
                ("TokenType", "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd", "http://docs.oasis-open.org/wss/oasis-wss-soap-message-security-1.1#EncryptedKey");

            XmlElement wsseRef = header_body.CreateElement("wsse", "Reference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            // The reference points at the header's EncryptedKey by its Id with a leading '#'.
            wsseRef.SetAttribute("URI", "#" + keyEleId);
            secondSecurityToken.AppendChild(wsseRef);
            importedData.GetElementsByTagName("KeyInfo")[0].AppendChild(secondSecurityToken);

            soapBody.AppendChild(importedData);
            //Build up structure
            soapHeader.AppendChild(wsse);
            soapHeader.AppendChild(serviceEle);
            // The header children end up in the order Security, serviceHeader, technicalAddress.
            soapHeader.AppendChild(techEle);

            envelopeEle.AppendChild(soapHeader);
            envelopeEle.AppendChild(soapBody);
            // The envelope must be complete before signing, because SignXml resolves both Ids in
            // this document and prepends the signature to its Security element.
            header_body.AppendChild(envelopeEle);

            // Include <?xml version=".. at top if needed
            header_body.InsertBefore(xmldecl, header_body.DocumentElement);

            //Sign the entire document
            SignXml(signCert, serviceId, soapBodyId, ref header_body, bankCentral);

            return header_body;
        }

        /// <summary>
        /// Builds the get soap needed for retrieval of statuses
        /// </summary>
        /// <param name="signCert">Cert used for signing</param>
        /// <param name="header">The service header</param>
        /// <param name="statusType">Type of status (GetStatus,GetFileStatus,GetBankStatus,GetMsgStatus,GetPaymStatus)</param>
        /// <param name="bankCentral">Name of bank central</param>
        /// <returns>XML object ready to send</returns>
        private XmlDocument BuildGetSoap(X509Certificate2 signCert, ServiceHeader header, string statusType, string bankCentral)
        {
            try
            {
                // Builds an unencrypted, signed request: the same service header as the other
                // calls and a body holding only an empty element named after the status type.
                System.Xml.XmlDocument xmlHeaderBody = new System.Xml.XmlDocument();
                XmlDeclaration xmldecl = xmlHeaderBody.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);

                XmlElement envelopeEle = xmlHeaderBody.CreateElement("soap", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
                envelopeEle.SetAttribute("xmlns:ns", "http://bankconnect.dk/schema/2014");
                envelopeEle.SetAttribute("xmlns:ser", "http://service.bankconnect.dk");

                XmlElement soapHeader = xmlHeaderBody.CreateElement("soap", "Header", "http://schemas.xmlsoap.org/soap/envelope/");

                XmlElement wsse = xmlHeaderBody.CreateElement("wsse", "Security", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                wsse.SetAttribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                wsse.SetAttribute("mustUnderstand", "http://schemas.xmlsoap.org/soap/envelope/", "1");

                XmlElement serviceEle = xmlHeaderBody.CreateElement("serviceHeader", "http://bankconnect.dk/schema/2014");
                serviceEle.SetAttribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                string serviceId = "id-" + Guid.NewGuid().ToString();
                serviceEle.SetAttribute("Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", serviceId);
                serviceEle.SetAttribute("xmlns:ns2", "http://www.w3.org/2000/09/xmldsig#");
                serviceEle.SetAttribute("xmlns", "http://bankconnect.dk/schema/2014");

                XmlElement orgId = xmlHeaderBody.CreateElement("organisationIdentification", "http://bankconnect.dk/schema/2014");
                XmlElement mainReg = xmlHeaderBody.CreateElement("mainRegistrationNumber", "http://bankconnect.dk/schema/2014");
                mainReg.InnerText = header.organisationIdentification.mainRegistrationNumber;
                orgId.AppendChild(mainReg);
                XmlElement countryCode = xmlHeaderBody.CreateElement("isoCountryCode", "http://bankconnect.dk/schema/2014");
                countryCode.InnerText = header.organisationIdentification.isoCountryCode;
                orgId.AppendChild(countryCode);
                XmlElement funcId = xmlHeaderBody.CreateElement("functionIdentification", "http://bankconnect.dk/schema/2014");
                funcId.InnerText = header.functionIdentification;

                serviceEle.AppendChild(orgId);
                serviceEle.AppendChild(funcId);

                XmlElement erpInfo = xmlHeaderBody.CreateElement("erpInformation", "http://bankconnect.dk/schema/2014");
                XmlElement erpSystem = xmlHeaderBody.CreateElement("erpsystem", "http://bankconnect.dk/schema/2014");
                erpSystem.InnerText = header.erpInformation.erpsystem;
                erpInfo.AppendChild(erpSystem);
                XmlElement erpVersion = xmlHeaderBody.CreateElement("erpversion", "http://bankconnect.dk/schema/2014");
                erpVersion.InnerText = header.erpInformation.erpversion;
                erpInfo.AppendChild(erpVersion);

                serviceEle.AppendChild(erpInfo);

                XmlElement format = xmlHeaderBody.CreateElement("format", "http://bankconnect.dk/schema/2014");
                format.InnerText = header.format;
                serviceEle.AppendChild(format);
                XmlElement endToEnd = xmlHeaderBody.CreateElement("endToEndMessageId", "http://bankconnect.dk/schema/2014");
                // A new GUID has 36 characters, so it is always cut to its first 30: eight hex
                // digits, three groups of four and the first six of the last group. The result
                // replaces header.endToEndMessageId on the wire and is kept in internalEndToEndId
                // for the status messages.
                this.internalEndToEndId = Guid.NewGuid().ToString();
                this.internalEndToEndId = this.internalEndToEndId.Length > 30 ? this.internalEndToEndId.Substring(0, 30) : this.internalEndToEndId;
                endToEnd.InnerText = this.internalEndToEndId;

                serviceEle.AppendChild(endToEnd);
                XmlElement createDate = xmlHeaderBody.CreateElement("createDateTime", "http://bankconnect.dk/schema/2014");
                createDate.InnerText = header.createDateTime.ToString("O");
                serviceEle.AppendChild(createDate);

                XmlElement techEle = xmlHeaderBody.CreateElement("ns", "technicalAddress", "http://bankconnect.dk/schema/2014");

                XmlElement soapBody = xmlHeaderBody.CreateElement("soap", "Body", "http://schemas.xmlsoap.org/soap/envelope/");
                soapBody.SetAttribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                string soapBodyId = "id-" + Guid.NewGuid().ToString();
                soapBody.SetAttribute("Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", soapBodyId);

                // The status type string becomes the body element's local name in the schema
                // namespace, so it must be a valid XML name.
                XmlElement statusRequest = xmlHeaderBody.CreateElement(statusType, "http://bankconnect.dk/schema/2014");
                statusRequest.SetAttribute("xmlns:ns1", "http://bankconnect.dk/schema/2014");
                soapBody.AppendChild(statusRequest);

                //Build up structure
                soapHeader.AppendChild(wsse);
                soapHeader.AppendChild(serviceEle);
                soapHeader.AppendChild(techEle);

                envelopeEle.AppendChild(soapHeader);
                envelopeEle.AppendChild(soapBody);
                xmlHeaderBody.AppendChild(envelopeEle);

                xmlHeaderBody.InsertBefore(xmldecl, xmlHeaderBody.DocumentElement);
                // Only the service header and body are signed; there is no encryption step for
                // status requests.
                SignXml(signCert, serviceId, soapBodyId, ref xmlHeaderBody, bankCentral);

                return xmlHeaderBody;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Build transfer payment soap</para>
        /// <para>It build it based on the requirements for a schema that looks like:</para>
        /// <para>soap:Envelope</para>
        /// <para>  soap:Header</para>
        /// <para>      wsse:Security</para>
        /// <para>          xenc:EncryptedKey</para>
        /// <para>      serviceHeader</para>
        /// <para>      technicalAddress</para>
        /// <para>  soap:Body</para>
        /// <para>      xenc:EncryptedData</para>
        /// </summary>
        /// <param name="encryptCert">Cert used for encrypting</param>
        /// <param name="signCert">Cert used for signing</param>
        /// <param name="paymMessage">The payment</param>
        /// <param name="header">The serviceHeader</param>
        /// <param name="bankCentral">Name of bank central</param>
        private System.Xml.XmlDocument BuildTransferSoap(X509Certificate2 encryptCert, X509Certificate2 signCert, paymentMessage paymMessage, ServiceHeader header, string bankCentral)
        {
            try
            {
                // Create the soap:Body first
                System.Xml.XmlDocument xmlHeaderBody = new System.Xml.XmlDocument();
                // The body document starts as transferPayment wrapping paymentMessage; only
                // paymentMessage is referenced by the inner signature.
                XmlElement mainEncryptEle = xmlHeaderBody.CreateElement("ns", "transferPayment", "http://bankconnect.dk/schema/2014");
                mainEncryptEle.SetAttribute("xmlns:ns1", "http://bankconnect.dk/schema/2014");

                XmlElement paymentMessageEle = xmlHeaderBody.CreateElement("ns", "paymentMessage", "http://bankconnect.dk/schema/2014");
                string paymentMessageId = "Sign-" + Guid.NewGuid().ToString();
                // Lowercase "id" again, so the inner signature resolves "#Sign-..." with the base
                // resolver.
                paymentMessageEle.SetAttribute("id", paymentMessageId);

                // <paymentMessage>
                XmlElement formatEle = xmlHeaderBody.CreateElement("ns", "format", "http://bankconnect.dk/schema/2014");
                formatEle.InnerText = paymMessage.format;
                paymentMessageEle.AppendChild(formatEle);

                XmlElement mimeTypeEle = xmlHeaderBody.CreateElement("ns", "mimeType", "http://bankconnect.dk/schema/2014");
                mimeTypeEle.InnerText = paymMessage.mimeType;
                paymentMessageEle.AppendChild(mimeTypeEle);

                XmlElement compressedEle = xmlHeaderBody.CreateElement("ns", "compressed", "http://bankconnect.dk/schema/2014");
                compressedEle.InnerText = paymMessage.compressed;
                paymentMessageEle.AppendChild(compressedEle);

                XmlElement contentEle = xmlHeaderBody.CreateElement("ns", "content", "http://bankconnect.dk/schema/2014");
                // The compressed payment bytes travel as base64 text in content.
                contentEle.InnerText = Convert.ToBase64String(paymMessage.content);
                paymentMessageEle.AppendChild(contentEle);

                // Wrap message in transferPayment tag
                mainEncryptEle.AppendChild(paymentMessageEle);

                // Append <"ns":transferPayment></"ns":transferPayment> and make a document
                // to add to
                xmlHeaderBody.AppendChild(mainEncryptEle);

                XmlDeclaration xmldecl2 = xmlHeaderBody.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);
                xmlHeaderBody.InsertBefore(xmldecl2, xmlHeaderBody.DocumentElement);

                RSACryptoServiceProvider publicKey = (RSACryptoServiceProvider)encryptCert.PublicKey.Key; // The public key that wraps the session key

                // The inner signature is appended inside transferPayment after paymentMessage and
                // is encrypted together with it.
                SignContentXml(encryptCert, signCert, paymentMessageId, ref xmlHeaderBody, "ns:transferPayment");

                // transferPayment, the document root, is then replaced by EncryptedData, as in
                // renewal.
                DoEncrypt(xmlHeaderBody, "ns:transferPayment", "id-" + Guid.NewGuid().ToString().ToUpper(), publicKey, false);


                // The final soap document from here
                System.Xml.XmlDocument transferDocument = new System.Xml.XmlDocument();

                XmlDeclaration xmldecl = transferDocument.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);

                //Start with the envelope tags. The order is going to be this sequence to follow schema
                //(Soap header) -> (Soap body)
                XmlElement envelopeEle = transferDocument.CreateElement("soap", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
                envelopeEle.SetAttribute("xmlns:ns", "http://bankconnect.dk/schema/2014");
                envelopeEle.SetAttribute("xmlns:ser", "http://service.bankconnect.dk");

                XmlElement soapHeader = transferDocument.CreateElement("soap", "Header", "http://schemas.xmlsoap.org/soap/envelope/");

                //SoapHeader
                XmlElement wsse = transferDocument.CreateElement("wsse", "Security", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                wsse.SetAttribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                wsse.SetAttribute("mustUnderstand", "http://schemas.xmlsoap.org/soap/envelope/", "1");

                //ServiceHeader
                XmlElement serviceEle = transferDocument.CreateElement("soap", "serviceHeader", "http://bankconnect.dk/schema/2014");
                // This serviceHeader's wsu:Id is the header reference the outer signature covers.
                serviceEle.SetAttribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                string serviceId = "id-" + Guid.NewGuid().ToString();
                serviceEle.SetAttribute("Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", serviceId);
                serviceEle.SetAttribute("xmlns:ns2", "http://www.w3.org/2000/09/xmldsig#");
                serviceEle.SetAttribute("xmlns", "http://bankconnect.dk/schema/2014");

                XmlElement orgId = transferDocument.CreateElement("organisationIdentification", "http://bankconnect.dk/schema/2014");
                XmlElement mainReg = transferDocument.CreateElement("mainRegistrationNumber", "http://bankconnect.dk/schema/2014");
                mainReg.InnerText = header.organisationIdentification.mainRegistrationNumber;
                orgId.AppendChild(mainReg);
                XmlElement countryCode = transferDocument.CreateElement("isoCountryCode", "http://bankconnect.dk/schema/2014");
                countryCode.InnerText = header.organisationIdentification.isoCountryCode;
                orgId.AppendChild(countryCode);
                XmlElement funcId = transferDocument.CreateElement("functionIdentification", "http://bankconnect.dk/schema/2014");
                funcId.InnerText = header.functionIdentification;

                serviceEle.AppendChild(orgId);
                serviceEle.AppendChild(funcId);

                XmlElement erpInfo = transferDocument.CreateElement("erpInformation", "http://bankconnect.dk/schema/2014");
                XmlElement erpSystem = transferDocument.CreateElement("erpsystem", "http://bankconnect.dk/schema/2014");
                erpSystem.InnerText = header.erpInformation.erpsystem;
                erpInfo.AppendChild(erpSystem);
                XmlElement erpVersion = transferDocument.CreateElement("erpversion", "http://bankconnect.dk/schema/2014");
                erpVersion.InnerText = header.erpInformation.erpversion;
                erpInfo.AppendChild(erpVersion);

                serviceEle.AppendChild(erpInfo);

                XmlElement format = transferDocument.CreateElement("format", "http://bankconnect.dk/schema/2014");
                format.InnerText = header.format;
                serviceEle.AppendChild(format);
                XmlElement endToEnd = transferDocument.CreateElement("endToEndMessageId", "http://bankconnect.dk/schema/2014");
                endToEnd.InnerText = header.endToEndMessageId;
                serviceEle.AppendChild(endToEnd);
                XmlElement createDate = transferDocument.CreateElement("createDateTime", "http://bankconnect.dk/schema/2014");
                createDate.InnerText = header.createDateTime.ToString("O");
                serviceEle.AppendChild(createDate);

                // Tech
                XmlElement techEle = transferDocument.CreateElement("ns1", "technicalAddress", "http://bankconnect.dk/schema/2014");

                //SoapBody
                XmlElement soapBody = transferDocument.CreateElement("soap", "Body", "http://schemas.xmlsoap.org/soap/envelope/");
                soapBody.SetAttribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                string soapBodyId = "id-" + Guid.NewGuid().ToString();
                soapBody.SetAttribute("Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", soapBodyId);

                //SecurityTokenReference
                XmlElement security = transferDocument.CreateElement("wsse", "SecurityTokenReference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                XmlElement keyId = transferDocument.CreateElement("wsse", "KeyIdentifier", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                // As in renewal, KeyIdentifier names the bank certificate the session key was
                // wrapped for.
                keyId.InnerText = Convert.ToBase64String(encryptCert.Export(X509ContentType.Cert));
                XmlAttribute valueAtt = transferDocument.CreateAttribute("ValueType");
                valueAtt.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
                keyId.Attributes.Append(valueAtt);
                XmlAttribute encodingAtt = transferDocument.CreateAttribute("EncodingType");
                encodingAtt.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
                keyId.Attributes.Append(encodingAtt);
                security.AppendChild(keyId);

                // Handle encryptkey
                XmlNode encryptedKeyNode = xmlHeaderBody.GetElementsByTagName("EncryptedKey")[0];
                XmlElement importedKey = (XmlElement)transferDocument.ImportNode(encryptedKeyNode, true);
                // Here the EncryptedKey Id uses the prefix "ek-"; the body's reference below
                // points to it with '#'.
                string keyEleId = "ek-" + Guid.NewGuid().ToString().ToUpper();
                importedKey.SetAttribute("Id", keyEleId);
                XmlNode keyInfo = importedKey.ChildNodes[1];
                XmlNode cipherData = keyInfo.ChildNodes[0];
                // Drops the KeyName clause from the EncryptedKey's KeyInfo before the token
                // reference is added there.
                keyInfo.RemoveChild(cipherData);
                
                // Fix for SDC (they need these namespace attributes or the verification is not going to work that is done for 
                // the signature of renew certificate
                if (bankCentral == "SDC")
                {
                    XmlAttribute dsNamespaceAttribute = transferDocument.CreateAttribute(@"xmlns:ds");
                    dsNamespaceAttribute.Value = @"http://www.w3.org/2000/09/xmldsig#";
                    keyInfo.Attributes.Append(dsNamespaceAttribute);
                }

                keyInfo.AppendChild(security);
                wsse.AppendChild(importedKey);

                //EncryptedData
                XmlNode encryptedDataNode = xmlHeaderBody.GetElementsByTagName("EncryptedData")[0];
                XmlElement importedData = (XmlElement)transferDocument.ImportNode(encryptedDataNode, true);
                XmlNode embeddedKey = importedData.GetElementsByTagName("EncryptedKey")[0];
                importedData.GetElementsByTagName("KeyInfo")[0].RemoveChild(embeddedKey);
                XmlElement secondSecurityToken = transferDocument.CreateElement("wsse", "SecurityTokenReference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                secondSecurityToken.SetAttribute("xmlns:wsse11", "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd");
                secondSecurityToken.SetAttribute
                    ("TokenType", "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd", "http://docs.oasis-open.org/wss/oasis-wss-soap-message-security-1.1#EncryptedKey");

                XmlElement wsseRef = transferDocument.CreateElement("wsse", "Reference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                wsseRef.SetAttribute("URI", "#" + keyEleId);
                secondSecurityToken.AppendChild(wsseRef);
                importedData.GetElementsByTagName("KeyInfo")[0].AppendChild(secondSecurityToken);

                soapBody.AppendChild(importedData);

                //Build up structure
                soapHeader.AppendChild(wsse);
                soapHeader.AppendChild(serviceEle);
                soapHeader.AppendChild(techEle);

                envelopeEle.AppendChild(soapHeader);
                envelopeEle.AppendChild(soapBody);
                // Signing runs after the document is assembled, for the same reason as in renewal:
                // both Ids must resolve and the Security element must exist.
                transferDocument.AppendChild(envelopeEle);

                // Include <?xml version=".. at top if needed
                transferDocument.InsertBefore(xmldecl, transferDocument.DocumentElement);

                //Sign the entire document
                SignXml(signCert, serviceId, soapBodyId, ref transferDocument, bankCentral);

                // Return document
                return transferDocument;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sign headers and body in transfer payment and get payment methods
        /// </summary>
        /// <param name="signCert">Cert used to sign</param>
        /// <param name="toSignIdHeader">Header Id of element to sign</param>
        /// <param name="toSignIdBody">Body Id of element to sign</param>
        /// <param name="document">Method takes in the reference of a xmldocument and signs headers and body in it</param>
        /// <param name="bankCentral">Name of bank central</param>
        private void SignXml(X509Certificate2 signCert, string toSignIdHeader, string toSignIdBody, ref XmlDocument document, string bankCentral)
        {
            try
            {
                // Registers the RSA-SHA256 signature description under its XML-DSig URI so
                // SignedXml can compute that signature method.
                CryptoConfig.AddAlgorithm(typeof(System.Deployment.Internal.CodeSigning.RSAPKCS1SHA256SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");

                // The private key is exported with its private parameters, which needs an
                // exportable key, and loaded into a temporary provider; PersistKeyInCsp false
                // keeps that copy's key container from being kept after use.
                string privateKey = signCert.PrivateKey.ToXmlString(true);
                RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(new CspParameters(24));
                rsaKey.PersistKeyInCsp = false;
                rsaKey.FromXmlString(privateKey);

                //Use custom class to sign with reference
                SignedXmlWithId signedXml = new SignedXmlWithId(document) { SigningKey = rsaKey };

                //Create base64 BinarySecurityToken which contains the certificate (current design - otherwise add keyinfo in list to get it attached)
                string tokenId = "X509-" + Guid.NewGuid().ToString();
                XmlElement binarySecurityToken = document.CreateElement("wsse", "BinarySecurityToken", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                binarySecurityToken.SetAttribute("Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", tokenId);
                binarySecurityToken.SetAttribute("ValueType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3");
                binarySecurityToken.SetAttribute("EncodingType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary");
                // The token carries the signing certificate's DER bytes under wsu:Id "X509-...".
                // It is prepended after the signature, so the Security element ends up ordered
                // token, Signature, then the EncryptedKey the builder appended earlier.
                binarySecurityToken.InnerText = Convert.ToBase64String(signCert.Export(X509ContentType.Cert));

                // Set the signature ID
                signedXml.Signature.Id = "SIG-" + Guid.NewGuid().ToString();

                //Empty KeyInfo Id. Has to be there, otherwise wrongly digest (must exist in standard xml)
                KeyInfo keyInfo = new KeyInfo() { Id = "KI-" + Guid.NewGuid().ToString() };

                MemoryStream stream = new MemoryStream();
                XmlWriter xmlWriter = XmlWriter.Create(stream);
                // WCF's serializer writes a SecurityTokenReference for a local id; the output is
                // parsed back so its attributes can be adjusted.
                System.ServiceModel.Security.WSSecurityTokenSerializer.DefaultInstance.WriteKeyIdentifierClause(xmlWriter, new LocalIdKeyIdentifierClause("token_reference", typeof(X509SecurityToken)));
                xmlWriter.Flush();
                stream.Position = 0;

                XmlDocument tokenReferenceXml = new XmlDocument();
                tokenReferenceXml.Load(stream);
                // The reference root gets a wsu:Id of the form "STR-...".
                tokenReferenceXml.DocumentElement.RemoveAttribute("xmlns:o", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                tokenReferenceXml.DocumentElement.SetAttribute("Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", "STR-" + Guid.NewGuid().ToString());
                XmlAttribute attributeForX509Data = tokenReferenceXml.CreateAttribute("ValueType");
                attributeForX509Data.InnerText = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
                // XmlWriter output starts with an XML declaration, so ChildNodes[1] is the
                // SecurityTokenReference root and its first child the Reference element. Appending
                // an attribute with an existing name replaces it, so URI "#token_reference"
                // becomes "#X509-..." and points at the token above.
                tokenReferenceXml.ChildNodes[1].ChildNodes[0].Attributes.Append(attributeForX509Data);
                attributeForX509Data = tokenReferenceXml.CreateAttribute("URI");
                attributeForX509Data.InnerText = "#" + tokenId;
                tokenReferenceXml.ChildNodes[1].ChildNodes[0].Attributes.Append(attributeForX509Data);
                KeyInfoNode keyInfoNode = new KeyInfoNode();
                keyInfoNode.LoadXml(tokenReferenceXml.DocumentElement);
                keyInfo.AddClause(keyInfoNode);

                signedXml.KeyInfo = keyInfo;

                //Configure signedXml object, signing method canonocolization type
                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
                ((XmlDsigExcC14NTransform)signedXml.SignedInfo.CanonicalizationMethodObject).InclusiveNamespacesPrefixList = "soap";
                // Exclusive canonicalization with "soap" as an inclusive prefix is set for
                // SignedInfo just above and for the header reference below; the body reference
                // uses an empty prefix list.
                signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

                // Reference 1, to sign header:
                Reference headerReference = new Reference() { Uri = "#" + toSignIdHeader };
                // Reference 1 points at the serviceHeader's wsu:Id and reference 2 at the Body's;
                // both are digested with SHA-256.
                XmlDsigExcC14NTransform canonicalMethodHeader = new XmlDsigExcC14NTransform() { InclusiveNamespacesPrefixList = "soap" };
                headerReference.AddTransform(canonicalMethodHeader);
                headerReference.DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
                signedXml.AddReference(headerReference);

                //Reference 2, to sign only body
                Reference bodyReference = new Reference() { Uri = "#" + toSignIdBody };
                XmlDsigExcC14NTransform canonicalMethodBody = new XmlDsigExcC14NTransform() { InclusiveNamespacesPrefixList = "" };
                bodyReference.AddTransform(canonicalMethodBody);
                bodyReference.DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
                signedXml.AddReference(bodyReference);

                //Calculate signature
                signedXml.ComputeSignature();

                //Attach signature to message
                XmlElement xmlSignature = signedXml.GetXml();

                // Fix, set prefix to ds for certain banks only
                if (bankCentral.Equals("SDC", StringComparison.OrdinalIgnoreCase))
                {
                    // For "SDC", compared case-insensitively, the signature element gets the ds
                    // prefix.
                    xmlSignature.Prefix = "ds";
                    // Update the signature with the ds namespace enforcement
                    signedXml.ComputeSignature();
                }

                // Append signature to security tag in document
                document.DocumentElement.GetElementsByTagName("wsse:Security")[0].PrependChild(document.ImportNode(xmlSignature, true));

                // Then finally append the keyinfo
                document.DocumentElement.GetElementsByTagName("wsse:Security")[0].PrependChild(binarySecurityToken);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Signature for requests not using the network tags. E.g. payment file format, funcident007 etc.
        /// </summary>
        /// <param name="bank">Bank certificate</param>
        /// <param name="signCert">Cert used for signing</param>
        /// <param name="toSignId">Id of element to be signed</param>
        /// <param name="unencrypted">Reference of xml document to sign</param>
        /// <param name="elementToSign">Name of element to sign - e.g. TransferPayment</param>
        private void SignContentXml(X509Certificate2 bank, X509Certificate2 signCert, string toSignId, ref XmlDocument unencrypted, string elementToSign)
        {
            try
            {
                CryptoConfig.AddAlgorithm(typeof(System.Deployment.Internal.CodeSigning.RSAPKCS1SHA256SignatureDescription), "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");

                // Same temporary key copy as in SignXml; the signature context is the first
                // element whose qualified name equals elementToSign.
                string privateKey = signCert.PrivateKey.ToXmlString(true);
                RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(new CspParameters(24));
                rsaKey.PersistKeyInCsp = false;
                rsaKey.FromXmlString(privateKey);

                //Use custom class to sign with reference
                SignedXmlWithId signedXml = new SignedXmlWithId((XmlElement)unencrypted.GetElementsByTagName(elementToSign)[0])
                {
                    SigningKey = rsaKey,
                    SignedInfo = { CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl }
                };

                signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

                Reference reference = new Reference { Uri = "#" + toSignId };
                // The reference resolves "#Sign-..." through the lowercase id attribute and is
                // digested with SHA-256 after exclusive canonicalization.
                XmlDsigExcC14NTransform transform = new XmlDsigExcC14NTransform { Algorithm = SignedXml.XmlDsigExcC14NTransformUrl };
                reference.AddTransform(transform);
                reference.DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
                signedXml.AddReference(reference);

                //Include keyinfo for certificate in signed xml (X509Data only)
                KeyInfo keyInfo = new KeyInfo();
                // KeyInfo embeds the signing certificate and its subject name, so the signer's
                // certificate travels inside the encrypted payload.
                KeyInfoX509Data x509Data = new KeyInfoX509Data(signCert);
                x509Data.AddSubjectName(signCert.Subject);
                keyInfo.AddClause(x509Data);

                signedXml.KeyInfo = keyInfo;

                //Calculate signature
                signedXml.ComputeSignature();

                //Attach signature to message
                XmlElement xmlSignature = signedXml.GetXml();
                XmlElement addition = (XmlElement)unencrypted.ImportNode(xmlSignature, true);
                // The Signature is appended as the last child of the document element, which in
                // both callers is the element just signed, so the encryption that follows picks it
                // up.
                unencrypted.DocumentElement.AppendChild(addition);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Generate and return csr for use with the activation service call
        /// </summary>
        /// <param name="subject">Name in the csr</param>
        /// <param name="privateKey">Key private part</param>
        /// <param name="publicKey">Key public part</param>
        /// <returns>byte[] containing the csr</returns>
        private byte[] GeneratePKCS10CertificationRequest(X509Name subject, AsymmetricKeyParameter privateKey, AsymmetricKeyParameter publicKey)
        {
            try
            {
                //It fails with standard sha1. Before X509 standard this worked fine though.
                //sha256WithRSAEncryption
                KeyUsage keyUsage = new KeyUsage(KeyUsage.KeyEncipherment | KeyUsage.KeyCertSign);
                // A critical KeyUsage extension requests key encipherment and certificate signing.
                X509ExtensionsGenerator extensionGenerator = new X509ExtensionsGenerator();
                extensionGenerator.AddExtension(X509Extensions.KeyUsage, true, keyUsage);

                // The generated extensions are wrapped as a single attribute inside a DER set,
                // which becomes the CSR's attribute set.
                AttributeX509 attribute = new AttributeX509(PkcsObjectIdentifiers.Sha256WithRsaEncryption, new DerSet(extensionGenerator.Generate()));
                // The request is signed SHA-256 with RSA using the private key, binding the
                // subject name to the public key.
                Pkcs10CertificationRequest request = new Pkcs10CertificationRequest(PkcsObjectIdentifiers.Sha256WithRsaEncryption.Id,
                            subject, publicKey, new DerSet(attribute), privateKey);

                // GetEncoded returns the DER bytes that the SOAP builders base64-encode.
                return request.GetEncoded();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Compress byte[] into Gzip-stream
        /// </summary>
        /// <param name="bytData">byte[] to compress</param>
        /// <returns>Compressed stream</returns>
        private byte[] Compress(byte[] bytData)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                // GZipStream writes its final block and trailer only when closed, so Close has to
                // run before ToArray; empty input still yields a valid gzip stream of header and
                // trailer.
                Stream gzip = new GZipStream(ms, CompressionMode.Compress);
                gzip.Write(bytData, 0, bytData.Length);
                gzip.Close();
                // MemoryStream.ToArray still works after the stream has been closed by the gzip
                // Close above.
                byte[] compressedData = ms.ToArray();
                return compressedData;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Decompresses a gzip|zlib -stream to byte[]
        /// </summary>
        /// <param name="bytInput">The compresses stream intput</param>
        /// <returns>The decompressed stream</returns>
        private byte[] DeCompress(byte[] bytInput)
        {
            // Only gzip framing is read; input without a gzip header makes GZipStream throw
            // InvalidDataException, which reaches GetStatus's catch.
            try
            {
                //Input-Streams
                using (MemoryStream msInput = new MemoryStream(bytInput))
                {
                    //Decompression stream to gzip stream
                    using (GZipStream gzInput = new GZipStream(msInput, CompressionMode.Decompress))
                    {
                        //Output-Stream
                        using (MemoryStream msOutput = new MemoryStream())
                        {
                            byte[] bytTemp = new byte[4096];
                            int iRead;
                            // Reads at most 4096 bytes per pass until Read returns 0, copying only
                            // the iRead bytes actually returned, so output of any length is
                            // collected.
                            while ((iRead = gzInput.Read(bytTemp, 0, bytTemp.Length)) > 0)
                            {
                                msOutput.Write(bytTemp, 0, iRead);
                            }
                            return msOutput.ToArray();
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Helper method to get value of node BankCertificate in xml format of certificates
        /// </summary>
        /// <param name="certificates">The certificates</param>
        /// <returns>Serial number of bankcertificate</returns>
        private string GetBankCertificateSerial(XmlDocument certificates)
        {
            try
            {
                // Unlike the COM versions, a missing element yields an empty string instead of an
                // exception; the lookup runs twice, once to test and once to read.
                string bankCertificateSerialNumber = certificates.GetElementsByTagName("bankcertificate")[0] != null ? certificates.GetElementsByTagName("bankcertificate")[0].InnerText : string.Empty;
                return bankCertificateSerialNumber;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Helper method to get value of node CustomerCertificate in xml format of certificates
        /// </summary>
        /// <param name="certificates">The certificates</param>
        /// <returns>Serial number of customercertificate</returns>
        private string GetCustomerCertificateSerial(XmlDocument certificates)
        {
            try
            {
                string customerCertificateSerialNumber = certificates.GetElementsByTagName("custcertificate")[0] != null ? certificates.GetElementsByTagName("custcertificate")[0].InnerText : string.Empty;
                return customerCertificateSerialNumber;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the bank central.
        /// </summary>
        /// <returns>The bank central.</returns>
        /// <param name="certificates">Certificates.</param>
        private string GetBankCentralName(XmlDocument certificates)
        {
            try
            {
                // An empty bank central later fails every bank-specific switch with error "8".
                string bankCentralName = certificates.GetElementsByTagName("bankcentral")[0] != null ? certificates.GetElementsByTagName("bankcentral")[0].InnerText : string.Empty;
                return bankCentralName;
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Builds the activation soap.
        /// </summary>
        /// <returns>The activation soap.</returns>
        /// <param name="encryptCert">Encrypt cert.</param>
        /// <param name="agreement">Agreement.</param>
        /// <param name="actHeader">Att header.</param>
        private XmlDocument BuildActivationSoap(X509Certificate2 encryptCert, activationAgreement agreement, ActivationHeader actHeader)
        {
            try
            {
                XmlAttributes attribs = new XmlAttributes();
                XmlAttributeOverrides attrOverrides = new XmlAttributeOverrides();

                attribs.Xmlns = false;
                attribs.XmlType = new XmlTypeAttribute() { Namespace = "" };
                attrOverrides.Add(agreement.GetType(), attribs);

                XmlSerializer serializer = new XmlSerializer(agreement.GetType(), attrOverrides);
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");

                MemoryStream stream = new MemoryStream();
                serializer.Serialize(stream, agreement, ns);

                stream.Seek(0, SeekOrigin.Begin);
                XmlDocument soapDoc = new XmlDocument();
                soapDoc.Load(stream);

                XmlDocument xmlHeaderBody = new XmlDocument();
                // The body is activateServiceAgreement wrapping activationAgreement, which holds
                // activationCode and then certificateRequest, both base64 text.
                XmlElement mainEncryptEle = xmlHeaderBody.CreateElement("ns", "activateServiceAgreement", "http://bankconnect.dk/schema/2014");
                mainEncryptEle.SetAttribute("xmlns:ns1", "http://bankconnect.dk/schema/2014");

                XmlElement activationEle = xmlHeaderBody.CreateElement("ns", "activationAgreement", "http://bankconnect.dk/schema/2014");

                XmlElement activationCode = xmlHeaderBody.CreateElement("ns", "activationCode", "http://bankconnect.dk/schema/2014");
                activationCode.InnerText = Convert.ToBase64String(agreement.activationCode);

                activationEle.AppendChild(activationCode);

                XmlElement certReq = xmlHeaderBody.CreateElement("ns", "certificateRequest", "http://bankconnect.dk/schema/2014");
                certReq.InnerText = Convert.ToBase64String(agreement.certificateRequest);
                activationEle.AppendChild(certReq);

                mainEncryptEle.AppendChild(activationEle);

                xmlHeaderBody.AppendChild(mainEncryptEle);

                XmlDeclaration xmldecl2 = xmlHeaderBody.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);
                xmlHeaderBody.InsertBefore(xmldecl2, xmlHeaderBody.DocumentElement);

                RSACryptoServiceProvider publicKey = (RSACryptoServiceProvider)encryptCert.PublicKey.Key; // The public key that wraps the session key
                // The whole activateServiceAgreement element is encrypted to the bank certificate
                // under the id "ED-..."; no signature is added before or after.
                DoEncrypt(xmlHeaderBody, "ns:activateServiceAgreement", "ED-" + Guid.NewGuid().ToString().ToUpper(), publicKey, false);

                //Build up main xml document to sign and encrypt
                XmlDocument header_body = new XmlDocument();
                XmlDeclaration xmldecl = header_body.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);
                //Start with the envelope tags. The order is going to be this sequence to follow schema
                //(Soap header) -> (Soap body)
                XmlElement envelopeEle = header_body.CreateElement("soap", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");

                XmlElement soapHeader = header_body.CreateElement("soap", "Header", "http://schemas.xmlsoap.org/soap/envelope/");

                //SoapHeader
                XmlElement wsse = header_body.CreateElement("wsse", "Security", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                wsse.SetAttribute("xmlns:wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                wsse.SetAttribute("mustUnderstand", "http://schemas.xmlsoap.org/soap/envelope/", "1");

                //ServiceHeader
                XmlElement serviceEle = header_body.CreateElement("ns", "activationHeader", "http://bankconnect.dk/schema/2014");
                // The header here is activationHeader with ns-prefixed children and no format
                // element, matching the fields of ActivationHeader.
                serviceEle.SetAttribute("xmlns:ns1", "http://bankconnect.dk/schema/2014");

                XmlElement orgId = header_body.CreateElement("ns", "organisationIdentification", "http://bankconnect.dk/schema/2014");
                XmlElement mainReg = header_body.CreateElement("ns", "mainRegistrationNumber", "http://bankconnect.dk/schema/2014");
                mainReg.InnerText = actHeader.organisationIdentification.mainRegistrationNumber;
                orgId.AppendChild(mainReg);
                XmlElement countryCode = header_body.CreateElement("ns", "isoCountryCode", "http://bankconnect.dk/schema/2014");
                countryCode.InnerText = actHeader.organisationIdentification.isoCountryCode;
                orgId.AppendChild(countryCode);
                XmlElement funcId = header_body.CreateElement("ns", "functionIdentification", "http://bankconnect.dk/schema/2014");
                funcId.InnerText = actHeader.functionIdentification;

                serviceEle.AppendChild(orgId);
                serviceEle.AppendChild(funcId);

                XmlElement erpInfo = header_body.CreateElement("ns", "erpInformation", "http://bankconnect.dk/schema/2014");
                XmlElement erpSystem = header_body.CreateElement("ns", "erpsystem", "http://bankconnect.dk/schema/2014");
                erpSystem.InnerText = actHeader.erpInformation.erpsystem;
                erpInfo.AppendChild(erpSystem);
                XmlElement erpVersion = header_body.CreateElement("ns", "erpversion", "http://bankconnect.dk/schema/2014");
                erpVersion.InnerText = actHeader.erpInformation.erpversion;
                erpInfo.AppendChild(erpVersion);

                serviceEle.AppendChild(erpInfo);

                XmlElement endToEnd = header_body.CreateElement("ns", "endToEndMessageId", "http://bankconnect.dk/schema/2014");
                endToEnd.InnerText = actHeader.endToEndMessageId;
                serviceEle.AppendChild(endToEnd);
                XmlElement createDate = header_body.CreateElement("ns", "createDateTime", "http://bankconnect.dk/schema/2014");
                createDate.InnerText = actHeader.createDateTime.ToString("O");
                serviceEle.AppendChild(createDate);

                //Technical
                XmlElement techEle = header_body.CreateElement("ns", "technicalAddress", "http://bankconnect.dk/schema/2014");
                techEle.SetAttribute("xmlns:ns1", "http://bankconnect.dk/schema/2014");

                //SoapBody
                XmlElement soapBody = header_body.CreateElement("soap", "Body", "http://schemas.xmlsoap.org/soap/envelope/");

                //SecurityTokenReference
                XmlElement security = header_body.CreateElement("wsse", "SecurityTokenReference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                XmlElement keyId = header_body.CreateElement("wsse", "KeyIdentifier", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                // Same KeyIdentifier structure as the other builders, naming the bank certificate
                // used for key wrapping.
                keyId.InnerText = Convert.ToBase64String(encryptCert.Export(X509ContentType.Cert));
                XmlAttribute valueAtt = header_body.CreateAttribute("ValueType");
                valueAtt.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
                keyId.Attributes.Append(valueAtt);
                XmlAttribute encodingAtt = header_body.CreateAttribute("EncodingType");
                encodingAtt.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
                keyId.Attributes.Append(encodingAtt);
                security.AppendChild(keyId);

                // Handle encryptkey
                XmlNode encryptedKeyNode = xmlHeaderBody.GetElementsByTagName("EncryptedKey")[0];
                XmlElement importedKey = (XmlElement)header_body.ImportNode(encryptedKeyNode, true);
                string keyEleId = "EK-" + Guid.NewGuid().ToString().ToUpper();
                importedKey.SetAttribute("Id", keyEleId);
                // The EncryptedKey's KeyName clause is removed and the token reference takes its
                // place.
                XmlNode keyInfo = importedKey.ChildNodes[1];
                XmlNode cipherData = keyInfo.ChildNodes[0];
                keyInfo.RemoveChild(cipherData);

                keyInfo.AppendChild(security);
                wsse.AppendChild(importedKey);

                //EncryptedData
                XmlNode encryptedDataNode = xmlHeaderBody.GetElementsByTagName("EncryptedData")[0];
                XmlElement importedData = (XmlElement)header_body.ImportNode(encryptedDataNode, true);
                XmlNode embeddedKey = importedData.GetElementsByTagName("EncryptedKey")[0];
                importedData.GetElementsByTagName("KeyInfo")[0].RemoveChild(embeddedKey);
                XmlElement secondSecurityToken = header_body.CreateElement("wsse", "SecurityTokenReference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                secondSecurityToken.SetAttribute("xmlns:wsse11", "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd");
                secondSecurityToken.SetAttribute
                    ("TokenType", "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd", "http://docs.oasis-open.org/wss/oasis-wss-soap-message-security-1.1#EncryptedKey");

                XmlElement wsseRef = header_body.CreateElement("wsse", "Reference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                // This reference URI is the EncryptedKey Id exactly as generated, without a
                // leading '#'.
                wsseRef.SetAttribute("URI", keyEleId);
                secondSecurityToken.AppendChild(wsseRef);
                importedData.GetElementsByTagName("KeyInfo")[0].AppendChild(secondSecurityToken);

                soapBody.AppendChild(importedData);
                //Build up structure
                soapHeader.AppendChild(wsse);
                soapHeader.AppendChild(serviceEle);
                soapHeader.AppendChild(techEle);

                envelopeEle.AppendChild(soapHeader);
                envelopeEle.AppendChild(soapBody);
                header_body.AppendChild(envelopeEle);

                // Include <?xml version=".. at top if needed
                header_body.InsertBefore(xmldecl, header_body.DocumentElement);

                // Returned unsigned: header and body carry no wsu:Id, and SignXml is not called on
                // this path.
                return header_body;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Do Encrypt.
        /// </summary>
        /// <param name="doc">Document.</param>
        /// <param name="ElementToEncrypt">Element to encrypt.</param>
        /// <param name="EncryptionElementID">Encryption element I.</param>
        /// <param name="Alg">Alg.</param>
        /// <param name="EncryptContentOnly">If set to <c>true</c> encrypt content only.</param>
        private void DoEncrypt(XmlDocument doc, string ElementToEncrypt, string EncryptionElementID, RSA Alg, bool EncryptContentOnly)
        {
            // Only the id and the key are checked; if no element has the given qualified name, the
            // lookup yields null and EncryptData throws instead.
            if (EncryptionElementID == null) { throw new ArgumentNullException("EncryptionElementID"); }
            if (Alg == null) { throw new ArgumentNullException("Alg"); }

            XmlElement elementToEncrypt = (XmlElement)doc.GetElementsByTagName(ElementToEncrypt)[0];
            Aes sessionKey = null;
            try
            {
                // Aes.Create supplies a random 256-bit session key and IV; the key is cleared in
                // finally whatever happens.
                sessionKey = Aes.Create();
                //chances for success is higher with CBC instead of ECB
                sessionKey.KeySize = 256;
                sessionKey.Mode = CipherMode.CBC;

                EncryptedXml exml = new EncryptedXml();
                // EncryptData with content-only false encrypts the whole element's markup and
                // returns the IV followed by the ciphertext.
                byte[] encryptedElement = exml.EncryptData(elementToEncrypt, sessionKey, EncryptContentOnly);

                EncryptedData edata = new EncryptedData();
                edata.Type = EncryptedXml.XmlEncElementContentUrl;
                edata.Id = EncryptionElementID;

                edata.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url);

                EncryptedKey ek = new EncryptedKey();

                // The session key is wrapped with the bank's RSA key using OAEP padding, matching
                // the RSA-OAEP method URI set next.
                byte[] encryptedKey = EncryptedXml.EncryptKey(sessionKey.Key, Alg, true);

                ek.CipherData = new CipherData(encryptedKey);
                ek.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSAOAEPUrl);

                DataReference dataReference = new DataReference();

                // The DataReference ties the EncryptedKey to the EncryptedData by Id, e.g. "#id-"
                // followed by the upper-case GUID.
                dataReference.Uri = "#" + EncryptionElementID;

                ek.AddReference(dataReference);

                // The EncryptedKey starts out embedded in EncryptedData's KeyInfo; each builder
                // that calls this method removes it from there and moves a copy into the Security
                // header.
                edata.KeyInfo.AddClause(new KeyInfoEncryptedKey(ek));

                // A KeyName without a value goes into the EncryptedKey's KeyInfo as its first
                // child; the builders remove exactly that child and put a SecurityTokenReference
                // there instead.
                KeyInfoName keyInfoName = new KeyInfoName { Value = null };
                ek.KeyInfo.AddClause(keyInfoName);

                edata.CipherData.CipherValue = encryptedElement;

                // ReplaceElement with content false swaps the whole element for the EncryptedData;
                // since each caller passes the document root, EncryptedData becomes the new root.
                EncryptedXml.ReplaceElement(elementToEncrypt, edata, false);

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (sessionKey != null)
                {
                    sessionKey.Clear();
                }
            }
        }

        /// <summary>
        /// SignedXml resolves references through GetIdElement, whose base version matches only
        /// unprefixed Id, id or ID attributes; this subclass adds a fallback to wsu:Id so
        /// references to the service header, body and security tokens resolve.
        /// </summary>
        private class SignedXmlWithId : SignedXml
        {
            /// <summary>Initializes a new instance of the <see cref="T:System.Security.Cryptography.Xml.SignedXml"></see> class using the specified <see cref="T:System.Xml.XmlDocument"></see> object.</summary>
            /// <param name="xmlDocument">An <see cref="T:System.Xml.XmlDocument"></see> object.</param>
            public SignedXmlWithId(XmlDocument xmlDocument) : base(xmlDocument)
            {
            }

            /// <summary>Initializes a new instance of the <see cref="T:System.Security.Cryptography.Xml.SignedXml"></see> class using the specified <see cref="T:System.Xml.XmlElement"></see> object.</summary>
            /// <param name="xmlElement">An <see cref="T:System.Xml.XmlElement"></see> object.</param>
            public SignedXmlWithId(XmlElement xmlElement) : base(xmlElement)
            {
            }

            /// <summary>Initializes a new instance of the <see cref="T:System.Security.Cryptography.Xml.SignedXml"></see> class.</summary>
            public SignedXmlWithId()
            {
            }

            /// <summary>Retrieves the "Id" element.</summary>
            /// <returns>An <see cref="T:System.Xml.XmlElement"></see> that represents the "Id" element of an XML digital signature reference.</returns>
            /// <param name="doc">An <see cref="T:System.Xml.XmlDocument"></see> that represents the Extensible Markup Language (XML) document containing the element to parse.</param>
            /// <param name="id">The name of the "Id" element.</param>
            public override XmlElement GetIdElement(XmlDocument doc, string id)
            {
                var elem = base.GetIdElement(doc, id);

                if(elem == null)
                {
                    System.Xml.XmlNamespaceManager nsManager = new System.Xml.XmlNamespaceManager(doc.NameTable);
                    nsManager.AddNamespace("wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                    // The fallback searches the whole document for an element whose wsu:Id equals
                    // id, such as "id-..." on the Body; the id is placed in the XPath between
                    // double quotes.
                    elem = doc.SelectSingleNode(@"//*[@wsu:Id=""" + id + @"""]", nsManager) as XmlElement;
                }

                return elem;
            }
        }

        /// <summary>
        /// Maps a bank central name to element names; "SDC" and "BD" leave GetResponse and
        /// Compressed null, and any other name throws.
        /// </summary>
        private class BankNameSpaces
        {
            public string SignatureElement { get; set; }
            public string CorporateMessageElement { get; set; }
            public string ContentElement { get; set; }
            public string ErrorElement { get; set; }
            public string PaymentResponse { get; set; }
            public string GetResponse { get; set; }
            public string Compressed { get; set; }
            public BankNameSpaces(string bankCentral)
            {
                switch (bankCentral)
                {
                    case "BEC":
                        SignatureElement = "ds:Signature";
                        CorporateMessageElement = "bc:corporateMessage";
                        ContentElement = "bc:content";
                        ErrorElement = "SOAP-ENV:Fault";
                        PaymentResponse = "bc:paymentResponse";
                        GetResponse = "bc:";
                        Compressed = "bc:compressed";
                        break;
                    case "SDC":
                        SignatureElement = "ds:Signature";
                        CorporateMessageElement = "bc:corporateMessage";
                        ContentElement = "bc:content";
                        ErrorElement = "SOAP-ENV:Fault";
                        PaymentResponse = "bc:paymentResponse";
                        break;
                    case "BD":
                        SignatureElement = "ds:Signature";
                        CorporateMessageElement = "bc:corporateMessage";
                        ContentElement = "content";
                        ErrorElement = "SOAP-ENV:Fault";
                        PaymentResponse = "bc:paymentResponse";
                        break;
                    default:
                        throw new Exception("No valid bankname supplied");
                }
            }
        }

        /// <summary>
        /// Builds the standard certificate xml with nodes for certificates within
        /// </summary>
        /// <returns>Xml document</returns>
        private XmlDocument CreateStandardCertificateXml()
        {
            // Same empty skeleton as the COM version, with a UTF-8 XML declaration placed before
            // the root.
            XmlDocument certificates = new XmlDocument();
            XmlDeclaration xmldecl = certificates.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);

            // <certificates></certificates>
            XmlElement certificatesElement = certificates.CreateElement("certificates");
            // <bankcertificate></bankcertificate>
            XmlElement bankCertificateElement = certificates.CreateElement("bankcertificate");
            certificatesElement.AppendChild(bankCertificateElement);
            // <bankcentral></bankcentral>
            XmlElement bankCentralElement = certificates.CreateElement("bankcentral");
            certificatesElement.AppendChild(bankCentralElement);
            // <custcertificate></custcertificate>
            XmlElement custCertificateElement = certificates.CreateElement("custcertificate");
            certificatesElement.AppendChild(custCertificateElement);

            certificates.AppendChild(certificatesElement);
            certificates.InsertBefore(xmldecl, certificates.DocumentElement);
            return certificates;
        }

        /// <summary>
        /// Builds an errormessage returned from internal methods of this wrapper
        /// </summary>
        /// <param name="message">Wanted to return to consumer</param>
        /// <returns>Error document</returns>
        private XmlDocument CreateErrorMessage_NET(string message, Exception ex = null)
        {
            // The document is still empty when the declaration is inserted, so InsertBefore with a
            // null reference node just makes it the first child.
            XmlDocument errorMessage = new XmlDocument();
            XmlDeclaration xmldecl = errorMessage.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root = errorMessage.DocumentElement;
            errorMessage.InsertBefore(xmldecl, root);

            XmlElement error = errorMessage.CreateElement("error");
            XmlElement messageNode = errorMessage.CreateElement("message");
            // The id attribute here is always "NotSet": ("2", null) gives <error><message
            // endtoendid="NotSet">2</message></error>.
            messageNode.SetAttribute("endtoendid", "NotSet");
            
            XmlText messText = errorMessage.CreateTextNode(message);
            messageNode.AppendChild(messText);

            if(ex != null)
            {
                // With an exception, a stacktrace element is added to error ahead of the message
                // element.
                XmlElement stackTrace = errorMessage.CreateElement("stacktrace");
                XmlText textNode = errorMessage.CreateTextNode(ex.StackTrace);
                stackTrace.AppendChild(textNode);
                error.AppendChild(stackTrace);
            }

            error.AppendChild(messageNode);
            errorMessage.AppendChild(error);
            return errorMessage;
        }

        /// <summary>
        /// Create default statuses xml to contain all statuses
        /// </summary>
        /// <returns>Xml document</returns>
        private XmlDocument CreateStatusXml()
        {
            XmlDocument statuses = new XmlDocument();
            XmlDeclaration xmldecl = statuses.CreateXmlDeclaration("1.0", "UTF-8", string.Empty);
            XmlElement statusElement = statuses.CreateElement("files");

            statuses.AppendChild(statusElement);
            statuses.InsertBefore(xmldecl, statuses.DocumentElement);

            return statuses;
        }

        /// <summary>
        /// Adds status to the statuses document
        /// </summary>
        /// <param name="newStatus">New status to be added to the document</param>
        /// <param name="statusses">Document containing the statuses</param>
        private void AddStatus(XmlDocument newStatus, ref XmlDocument statusses)
        {
            XmlElement files = (XmlElement)statusses.GetElementsByTagName("files")[0];

            XmlElement file = statusses.CreateElement("file");

            XmlElement content = statusses.CreateElement("content");
            if(newStatus.DocumentElement.Name.Equals("error"))
            {
                content.InnerXml = newStatus.DocumentElement.OuterXml;
            }
            else
            {
                content.InnerXml = newStatus.DocumentElement.InnerXml;
            }

            file.AppendChild(content);

            files.AppendChild(file);
        }
    }
}
