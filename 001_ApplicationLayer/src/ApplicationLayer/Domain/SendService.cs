/*
 * Prepares JPK report files and uploads them to a gate web service. The report XML is zipped,
 * split into parts and each part is AES-encrypted in place. An upload-metadata XML describes the
 * parts and carries the AES key, RSA-encrypted with the public key of the gate's certificate. Each
 * entry point builds that metadata and then writes it to disk, signs it, takes an already signed
 * file from disk, or adds encrypted authorization data. Sending posts the metadata, uploads every
 * part to the URLs the gate returns, posts FinishUpload and reads the status. The single shared
 * instance holds a per-URL certificate map and the AES key and IV, and reports progress through
 * SendingProgress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using PrilaDex.Internal.Tools;
using PrilaDex.JPK.ApplicationLayer.Helpers;
using PrilaDex.JPK.ApplicationLayer.Upload;


namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    /// <summary>
    /// Only reachable through GetInstance, because the constructor is private, so every caller
    /// shares the same certificate map and AES key fields.
    /// </summary>
    public class SendService
    {
        /// <summary>
        /// Raised with a null sender and a percentage in ProgressPercentage: 0–30 while zipping,
        /// 30–60 while splitting, 60–95 while uploading parts, then 97 and 99 near the end.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> SendingProgress;

        /// <summary>
        /// A handler that throws is ignored, so a failing progress listener cannot abort an upload
        /// that is in progress.
        /// </summary>
        private void OnSendingProgress(int progress)
        {
            try
            {
                if (SendingProgress != null)
                {
                    SendingProgress(null, new ProgressChangedEventArgs(progress, null));
                }
            }
            catch
            {
                //no critically
            }
        }

        /// <summary>
        /// Created in the constructor and created again at the start of each CreateInitUpload; the
        /// part encryption, the RSA-wrapped key in the metadata and the encrypted AuthData all read
        /// these fields within that one call.
        /// </summary>
        private byte[] aes256Key;
        /// <summary>
        /// Sent in plain base64 as the AES IV element of the metadata; only the key is
        /// RSA-encrypted.
        /// </summary>
        private byte[] aes256IV;
        /// <summary>
        /// Keyed by the exact gate URL string that GetGateUrl returns, so a URL differing only by a
        /// trailing slash or letter case is a different entry.
        /// </summary>
        private Dictionary<string, X509Certificate2> x509Certificate2ForJpkGate = new Dictionary<string, X509Certificate2>();

        /// <summary>
        /// Created on first use; creating it registers the embedded gate certificates and changes
        /// the process-wide ServicePointManager settings.
        /// </summary>
        private static SendService sendService;
        public static SendService GetInstance()
        {
            if (sendService == null)
            {
                sendService = new SendService();
            }

            return sendService;
        }

        /// <summary>
        /// A non-empty JpkGateUrl app setting overrides both gate types. Such a URL has no
        /// certificate unless SetCertificateForJpkGate or CertyficateOverwriting registers one, and
        /// GetRSAParametersForJpkGate throws without it. Endpoint paths such as
        /// "api/Storage/Status/" are appended with no separator, so every gate URL must end with a
        /// slash.
        /// </summary>
        public static string GetGateUrl(GateType gateType)
        {
            var gateUrl = ConfigurationManager.AppSettings["JpkGateUrl"]; //np. bramka zastępcza JpkGate na 127.0.0.1
            if (!string.IsNullOrEmpty(gateUrl))
            {
                return gateUrl;
            }

            // GateType.MF selects the production resource URL; every other GateType value falls to
            // the test URL.
            switch (gateType)
            {
                case GateType.MF:
                    {
                        return SendResource.MFUrlService; //bramka produkcyjna
                    }
                default:
                    {
                        return SendResource.TestUrlService; //bramka testowa
                    }
            }
        }

        /// <summary>
        /// Remove on a missing key does nothing, so this inserts a new entry or replaces the
        /// existing one. A null URL throws from the dictionary.
        /// </summary>
        public void SetCertificateForJpkGate(string gateUrl, X509Certificate2 x509Certificate2)
        {
            this.x509Certificate2ForJpkGate.Remove(gateUrl);
            this.x509Certificate2ForJpkGate.Add(gateUrl, x509Certificate2);
        }

        /// <summary>
        /// Returns null for an unknown URL instead of throwing; callers decide whether that is an
        /// error.
        /// </summary>
        public X509Certificate2 GetCertificateForJpkGate(string gateUrl)
        {
            if (!x509Certificate2ForJpkGate.ContainsKey(gateUrl))
            {
                return null;
            }
            else
            {
                return x509Certificate2ForJpkGate[gateUrl];
            }
        }

        /// <summary>
        /// Gives the RSA public key used to encrypt the AES key for this gate. The null certificate
        /// case is checked first so it gets its own message; the explicit cast means a key of
        /// another algorithm throws before the second check is reached.
        /// </summary>
        public System.Security.Cryptography.RSAParameters GetRSAParametersForJpkGate(string gateUrl)
        {
            var certificate = GetCertificateForJpkGate(gateUrl);
            if (certificate == null)
            {
                throw new ArgumentException(string.Format("Brak certyfikatu dla podanego adresu bramki: \n{0} \n\nPrawdopodobnie niepoprawny adres bramki.", gateUrl));
            }

            var publicKey = (System.Security.Cryptography.RSACryptoServiceProvider)certificate?.PublicKey?.Key;
            if (publicKey == null)
            {
                throw new ArgumentException(string.Format("Błędny certyfikat dla podanego adresu bramki: \n{0} \n\nBrak klucza publicznego.", gateUrl));
            }

            // false exports only the public modulus and exponent, which is all RSAEncrypt needs.
            return publicKey.ExportParameters(false);
        }

        /// <summary>
        /// Looks in the local machine's personal store for valid certificates whose friendly name
        /// is the fixed prefix plus the gate URL. A candidate must pass Verify and have an e-mail
        /// or simple name ending in the checked domain suffixes. It replaces the current one if
        /// none is registered, the current one is outside its validity dates, or the current one
        /// fails Verify. Otherwise it replaces it only if it became valid later. Because
        /// currentCertificate moves along with each replacement, the certificate with the latest
        /// NotBefore among the accepted ones wins.
        /// </summary>
        public void CertyficateOverwriting(string gateUrl)
        {
            X509Certificate2Collection collection = CertyficateFind("SAGE_" + gateUrl);
            var currentCertificate = GetCertificateForJpkGate(gateUrl);

            foreach (var certificate in collection)
            {
                if (certificate.Verify())
                {
                    string simpleName = certificate.GetNameInfo(X509NameType.SimpleName, false);
                    string email = certificate.GetNameInfo(X509NameType.EmailName, false);

                    if (email.EndsWith("@mf.gov.pl") || simpleName.EndsWith(".mf.gov.pl"))
                    {
                        if (currentCertificate == null ||
                            currentCertificate.NotAfter < DateTime.Today ||
                            DateTime.Today < currentCertificate.NotBefore ||
                            !currentCertificate.Verify())
                        {
                            SetCertificateForJpkGate(gateUrl, certificate);
                            currentCertificate = certificate;
                        }
                        else if (currentCertificate.NotBefore < certificate.NotBefore)
                        {
                            SetCertificateForJpkGate(gateUrl, certificate);
                            currentCertificate = certificate;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the store with OpenExistingOnly, so a store that does not exist throws instead of
        /// being created. It keeps certificates valid at the current time whose FriendlyName equals
        /// the argument exactly and case-sensitively. When none match, the result is an empty
        /// collection, not null.
        /// </summary>
        public static X509Certificate2Collection CertyficateFind(
            string certificateFriendlyName,
            StoreName storeName = StoreName.My,
            StoreLocation storeLocation = StoreLocation.LocalMachine
            )
        {
            X509Store store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.OpenExistingOnly);

            X509Certificate2Collection validCertificates = store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
            X509Certificate2Collection certificates = new X509Certificate2Collection();

            foreach (X509Certificate2 item in validCertificates)
            {
                if (item.FriendlyName == certificateFriendlyName)
                    certificates.Add(item);
            }
            return certificates;
        }

        /// <summary>
        /// Registers the embedded certificates for the production and test URLs, so both default
        /// gates work without anything in the store. The initial AES key and IV are replaced later
        /// by every CreateInitUpload.
        /// </summary>
        private SendService()
        {
            SetCertificateForJpkGate(SendResource.MFUrlService, new X509Certificate2(SendResource.e_dokumenty_mf_gov_pl_20270707));
            SetCertificateForJpkGate(SendResource.TestUrlService, new X509Certificate2(SendResource.test_e_dokumenty_mf_gov_pl_20270707));
            aes256Key = CryptographyHelper.GenerateAES256Key();
            aes256IV = CryptographyHelper.GenerateAes256IV();

            // These are process-wide: every HttpWebRequest in the application afterwards accepts a
            // server certificate only with no SSL policy errors and uses TLS 1.2 only.
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Funkcja służy do tworzenia pliku metadanych umożliwiających wysyłkę JPK do Ministerstwa Finansów.
        /// </summary>
        /// <param name="jpkReportRecord">Obiekt typu JpkReportRecord zawierający podstawowe informacje o raporcie</param>
        /// <param name="documentType">Rodzaj działu JPK.</param>
        /// <param name="gateType">Typ bramki.</param>
        /// <param name="metadataDocumentsPath">Ścieżka do metadanych.</param>
        /// <param name="cancelToken">Wskaźnik zatrzymania operacji.</param>
        /// <returns>Obiekt typu JpkReportState</returns>
        public JpkReportState CreateMetadata(
            JpkReportRecord jpkReportRecord, 
            ControlType documentType, 
            GateType gateType,
            string metadataDocumentsPath,
            CancellationToken cancelToken)
        {
            var result = default(JpkReportState);

            try
            {
                cancelToken.ThrowIfCancellationRequested();
                // Progress starts at 1 and ends at 99 in the finally block. The zip, split and
                // upload handlers report the values in between.
                OnSendingProgress(1);

                var gateUrl = GetGateUrl(gateType);

                // The RSA key is fetched before building the metadata, so a gate without a
                // certificate fails before any zipping or encryption happens.
                var rsaParameters = GetRSAParametersForJpkGate(gateUrl);

                // The metadata always describes the ".xml" file next to the report path. Building
                // it also creates the encrypted part files on disk, with the AES key of this call.
                var metadataUploadXml = CreateInitUploadXML(documentType, jpkReportRecord.GetFilePathWithoutExtension() + ".xml", rsaParameters, cancelToken);

                cancelToken.ThrowIfCancellationRequested();

                // With no target folder given, the metadata is written into the report's own
                // folder.
                if (string.IsNullOrWhiteSpace(metadataDocumentsPath))
                {
                    metadataDocumentsPath = jpkReportRecord.FilePath;
                }

                string metadataFilePath = Path.Combine(metadataDocumentsPath, jpkReportRecord.GetMetadataFile());

                try
                {
                    File.WriteAllText(metadataFilePath, metadataUploadXml);
                }
                catch (Exception ex)
                {
                    // Only the message of the write error is kept; the original exception is not
                    // attached as inner exception.
                    throw new ArgumentException(string.Format("Błąd przy zapisie pliku metadanych. \n{0}", ex.Message));
                }

                jpkReportRecord.MetadataFilename = metadataFilePath;

                // Only an Unsend record moves to Created; records already in a later state keep
                // their state when metadata is made again.
                if(jpkReportRecord.InternalState == JpkStatus.Unsend)
                {
                    jpkReportRecord.InternalState = JpkStatus.Created;
                }

                cancelToken.ThrowIfCancellationRequested();

                jpkReportRecord.Description = string.Empty;

                // The returned state carries no gate status code or sent date, because nothing has
                // been sent yet.
                result = new JpkReportState(jpkReportRecord)
                {
                    Control = documentType
                };
                OnSendingProgress(97);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on success, on failure and on cancellation alike, so listeners see 99 even
                // when an exception follows.
                OnSendingProgress(99);
            }

            return result;
        }


        /// <summary>
        /// Same as the full overload, but the signing error text is thrown away; it only reaches
        /// the caller through the thrown exception.
        /// </summary>
        public JpkReportState Send(JpkReportRecord jpkReportRecord, ControlType documentType, GateType gateType, CancellationToken cancelToken, X509Certificate2 certificate)
        {
            string signingErrorMessage = null;

            return Send(jpkReportRecord, documentType, gateType, cancelToken, certificate, ref signingErrorMessage);
        }

        /// <summary>
        /// Funkcja służy do wysyłania JPK do Ministerstwa Finansów.
        /// </summary>
        /// <param name="jpkReportRecord">Obiekt typu JpkReportRecord zawierający podstawowe informacje o raporcie</param>
        /// <param name="documentType">Rodzaj działu JPK.</param>
        /// <param name="gateType">Typ bramki.</param>
        /// <param name="cancelToken">Wskaźnik zatrzymania operacji.</param>
        /// <param name="certificate">Certyfikat elektroniczny</param>
        /// <returns>Obiekt typu JpkReportState</returns>
        public JpkReportState Send(
            JpkReportRecord jpkReportRecord,
            ControlType documentType,
            GateType gateType,
            CancellationToken cancelToken,
            X509Certificate2 certificate,
            ref string signingErrorMessage
            )
        {
            JpkReportState result = default(JpkReportState);

            // Stays null when an external signer produced the signature, becomes "" when
            // certificate signing succeeds, and holds the error text when it fails.
            signingErrorMessage = null;

            try
            {
                cancelToken.ThrowIfCancellationRequested();
                OnSendingProgress(1);

                // Clean with an empty path is called both before building and in the finally
                // block, around the whole send.
                jpkReportRecord.Clean(string.Empty);

                string uploadXml = string.Empty;

                var gateUrl = GetGateUrl(gateType);

                var rsaParameters = GetRSAParametersForJpkGate(gateUrl);

                uploadXml = CreateInitUploadXML(documentType, jpkReportRecord.GetFilePathWithoutExtension() + ".xml", rsaParameters, cancelToken);

                cancelToken.ThrowIfCancellationRequested();

                // A registered ExternalSigner gets the first chance to sign. A null or empty
                // result, or having no handler, leads to signing here with the supplied
                // certificate.
                var signedXml = OnExternalSigner(certificate, uploadXml);

                if (string.IsNullOrEmpty(signedXml))
                {
                    XmlDocument uploadXmlDoc = new XmlDocument();
                    try
                    {
                        uploadXmlDoc.LoadXml(uploadXml);
                        uploadXmlDoc.PreserveWhitespace = false;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("Błąd wczytania xml z metadanymi. \n{0}", ex.Message), ex);
                    }

                    try
                    {
                        // The metadata is signed in memory and the signed text is posted directly;
                        // nothing is written to disk in this flow.
                        signedXml = CryptographyHelper.SignXml(uploadXmlDoc, certificate);
                        signingErrorMessage = "";
                    }
                    catch (Exception ex)
                    {
                        // The message joins the signing error and any inner exception text. It is
                        // stored in the ref parameter before throwing, so the caller can read it
                        // after catching.
                        signingErrorMessage = "Błąd podpisywania podpisem kwalifikowanym. \n" + ex.Message + ". \n" + ex.InnerException?.Message;
                        throw new ArgumentException(signingErrorMessage, ex);
                    }
                }

                // This overload stores the reference number on the record and maps gate error
                // codes to record states before rethrowing.
                var azureStorageFiles = SendInitUpload(signedXml, gateUrl, jpkReportRecord);

                // The parts are read from the report's FilePath folder, where CreateInitUploadXML
                // has just written them.
                PutBlobs(azureStorageFiles, jpkReportRecord.FilePath, cancelToken);

                FinishUpload(new FinishUploadFiles(azureStorageFiles), gateUrl);

                OnSendingProgress(97);

                Status status = null;

                try
                {
                    // The status is read once, right after finishing; a gate still working returns
                    // an in-progress code, not a final result.
                    status = Status(azureStorageFiles.ReferenceNumber, gateUrl);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Błąd pobrania statusu po wysłaniu. \n{0}", ex.Message), ex);
                }

                // Code is parsed with Int16.Parse, so a missing or non-numeric code throws.
                // InternalState becomes Sent whatever the code is; only SendWithAuthorizationData
                // maps codes to other states.
                result = new JpkReportState(jpkReportRecord)
                {
                    Code = Int16.Parse(status.Code),
                    Control = documentType,
                    SentDate = status.Timestamp,
                    Details = status.Details,
                    Description = status.Description,
                    InternalState = JpkStatus.Sent
                };
            }
            finally
            {
                // An exception thrown here replaces any exception already leaving the try block,
                // so a cleanup failure can hide the real send error.
                try
                {
                    jpkReportRecord.Clean(string.Empty);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Błąd usuwania danych pomocniczych, po wysłaniu plików. \n{0}", ex.Message), ex);
                }

                OnSendingProgress(99);
            }

            return result;
        }

        /// <summary>
        /// Funkcja służy do wysyłania JPK z podpisanym wcześniej plikiem metadanych (EPUAP) do Ministerstwa Finansów.
        /// </summary>
        /// <param name="jpkReportRecord">Obiekt typu JpkReportRecord zawierający podstawowe informacje o raporcie</param>
        /// <param name="documentType">Rodzaj działu JPK.</param>
        /// <param name="gateType">Typ bramki.</param>
        /// <param name="cancelToken">Wskaźnik zatrzymania operacji.</param>
        /// <param name="signedMetadataDocumentsPath">Ścieżka do podpisanych metadanych.</param>
        /// <returns>Obiekt typu JpkReportState</returns>
        public JpkReportState SendWithEpuap(
            JpkReportRecord jpkReportRecord,
            ControlType documentType,
            GateType gateType,
            string signedMetadataDocumentsPath,
            CancellationToken cancelToken)
        {
            JpkReportState result = default(JpkReportState);

            // Needs metadata made earlier by CreateMetadata, or a signed file found before;
            // otherwise there is nothing to send.
            if (!string.IsNullOrWhiteSpace(jpkReportRecord.MetadataFilename) || !string.IsNullOrWhiteSpace(jpkReportRecord.SignedMetadataFilename))
            {
                // Takes the first candidate path that exists and holds an XML-DSig Signature
                // element, so the order of the candidate list decides which file wins.
                var signedMetadataFilename = FindSignedMetadataFilename(jpkReportRecord.GetPossibleMetadataFilenameList(signedMetadataDocumentsPath));

                if (!string.IsNullOrWhiteSpace(signedMetadataFilename))
                {
                    jpkReportRecord.SignedMetadataFilename = signedMetadataFilename;

                    string metadataContent;
                    try
                    {
                        // The signed file is posted byte for byte as text. Its encrypted AES key
                        // must match the parts still on disk from the CreateMetadata call that
                        // produced the unsigned file.
                        metadataContent = File.ReadAllText(signedMetadataFilename);
                    }
                    catch (Exception ex)
                    {
                        throw new ArgumentException(string.Format("Nie można wczytać podpisanego pliku metadanych. \n{0}", ex.Message), ex);
                    }

                    var gateUrl = GetGateUrl(gateType);

                    // No RSA key lookup happens here; the encrypted key is already inside the
                    // signed metadata.
                    var azureStorageFiles = SendInitUpload(metadataContent, gateUrl, jpkReportRecord);

                    // Overwrites the reference number without condition, unlike the conditional
                    // update inside SendInitUpload.
                    jpkReportRecord.ReferenceNumber = azureStorageFiles.ReferenceNumber;

                    // This path checks the cancel token only inside PutBlobs and reports no
                    // progress before 60.
                    PutBlobs(azureStorageFiles, jpkReportRecord.FilePath, cancelToken);
                    FinishUpload(new FinishUploadFiles(azureStorageFiles), gateUrl);
                    OnSendingProgress(97);

                    // Cleanup runs only on the success path and before the status call, with the
                    // signed metadata folder passed in.
                    jpkReportRecord.Clean(signedMetadataDocumentsPath);

                    var status = Status(azureStorageFiles.ReferenceNumber, gateUrl);

                    result = new JpkReportState(jpkReportRecord)
                    {
                        Code = Int16.Parse(status.Code),
                        Control = documentType,
                        SentDate = status.Timestamp,
                        Details = status.Details,
                        Description = status.Description,
                        InternalState = JpkStatus.Sent
                    };
                }
                else
                {
                    throw new ArgumentException("Nie można znaleźć podpisanego pliku metadanych");
                }
            }
            else
            {
                throw new ArgumentException("Nie wygenerowano pliku metadanych");
            }

            return result;
        }
        
        /// <summary>
        /// Funkcja służy do wysyłania JPK z danymi autoryzującymi do Ministerstwa Finansów.
        /// </summary>
        /// <param name="jpkReportRecord">Obiekt typu JpkReportRecord zawierający podstawowe informacje o raporcie</param>
        /// <param name="documentType">Rodzaj działu JPK.</param>
        /// <param name="gateType">Typ bramki.</param>
        /// <param name="cancelToken">Wskaźnik zatrzymania operacji.</param>
        /// <param name="daneAutoryzujace">Dane z danych autoryzujących</param>
        /// <returns>Obiekt typu JpkReportState</returns>
        public JpkReportState SendWithAuthorizationData(
            JpkReportRecord jpkReportRecord,
            ControlType documentType,
            GateType gateType,
            CancellationToken cancelToken,
            DaneAutoryzujace daneAutoryzujace)
        {
            JpkReportState result = default(JpkReportState);

            try
            {
                cancelToken.ThrowIfCancellationRequested();
                OnSendingProgress(1);

                jpkReportRecord.Clean(string.Empty);

                var gateUrl = GetGateUrl(gateType);

                var rsaParameters = GetRSAParametersForJpkGate(gateUrl);

                // The authorization data is serialized and AES-encrypted with the same key as the
                // parts, then put into the metadata. The XML is posted unsigned.
                var metadataUploadXml = CreateInitUploadXML(documentType, jpkReportRecord.GetFilePathWithoutExtension() + ".xml", rsaParameters, cancelToken, daneAutoryzujace);

                cancelToken.ThrowIfCancellationRequested();

                var azureStorageFiles = SendInitUpload(metadataUploadXml, gateUrl, jpkReportRecord);

                // Stored on the record before the upload, so a failure later still leaves the
                // reference number for a later status check.
                jpkReportRecord.ReferenceNumber = azureStorageFiles.ReferenceNumber;

                PutBlobs(azureStorageFiles, jpkReportRecord.FilePath, cancelToken);

                FinishUpload(new FinishUploadFiles(azureStorageFiles), gateUrl);
                OnSendingProgress(97);

                var status = Status(azureStorageFiles.ReferenceNumber, gateUrl);

                result = new JpkReportState(jpkReportRecord)
                {
                    Code = Int16.Parse(status.Code),
                    Control = documentType,
                    SentDate = status.Timestamp,
                    Details = status.Details,
                    Description = status.Description,
                    InternalState = JpkStatus.Sent
                };

                // These gate status codes are treated as rejected authorization data, so the state
                // becomes AuthorizationError instead of Sent.
                if (result.Code == 419 || result.Code == 422 || result.Code == 418 || result.Code == 424)
                {
                    result.InternalState = JpkStatus.AuthorizationError;
                }
                else if (result.Code == 407)
                {
                    // Pulls the original reference number out of the description. For example,
                    // "Numer referencyjny oryginału to: ABCDEF-12345" gives REF_NR "ABCDEF-12345",
                    // 10 to 50 letters, digits or hyphens. Without a match the group value is
                    // empty, ReferenceNumber becomes empty and the state stays Sent.
                    Regex regex = new Regex(@".*\s{0,4}Numer referencyjny oryginału(\sto)?\s*\:?\s*(?<REF_NR>[0-9A-Za-z\-]{10,50})\s*");
                    Match match = regex.Match(result.Description);
                    result.ReferenceNumber = match.Groups["REF_NR"].Value;

                    if (!string.IsNullOrEmpty(result.ReferenceNumber))
                    {
                        result.InternalState = JpkStatus.Duplicate;
                    }
                }
            }
            finally
            {
                jpkReportRecord.Clean(string.Empty);
                OnSendingProgress(99);
            }

            return result;
        }

        /// <summary>
        /// Load throws on an existing file that is not well-formed XML instead of skipping it. The
        /// signature must be a direct child of the root in the XML-DSig namespace. When nothing
        /// matches the result is the empty string, not null.
        /// </summary>
        public static string FindSignedMetadataFilename(List<string> metadataFilenameList)
        {
            foreach (var metadataFilename in metadataFilenameList)
            {
                if (File.Exists(metadataFilename))
                {
                    XmlDocument signedMetadataDoc = new XmlDocument();
                    signedMetadataDoc.Load(metadataFilename);

                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(signedMetadataDoc.NameTable);
                    nsmgr.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");

                    XmlNode signature = signedMetadataDoc.DocumentElement.SelectSingleNode("ds:Signature", nsmgr);

                    if (signature != null)
                    {
                        return metadataFilename;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Resolves the URL the same way as sending, so the JpkGateUrl override also applies to
        /// status queries.
        /// </summary>
        public Status Status(string referenceNumber, GateType gateType)
        {
            return Status(referenceNumber, GetGateUrl(gateType));
        }

        /// <summary>
        /// The loop repeats only after a proxy 407 for which the user gave credentials. response is
        /// set only after GetResponse succeeds, and success returns from inside the using block, so
        /// a failed attempt leaves it null for the loop test.
        /// </summary>
        protected Status Status(string referenceNumber, string gateUrl)
        {
            var request = GetStatusRequest(referenceNumber, gateUrl);

            HttpWebResponse response = null;
            do
            {
                response = null;
                try
                {
                    using (response = (HttpWebResponse)request.GetResponse())
                    {
                        return GetData<Status>(response);
                    }
                }
                catch (WebException we)
                {
                    // A 400 response with a JSON body becomes a SendException carrying the gate's
                    // message, error list and code.
                    var badRequest = PrepareError(we);
                    if (badRequest != null)
                    {
                        throw new SendException(badRequest.Message, we, badRequest.Errors, badRequest.Code);
                    }

                    if (we.Response != null && ((HttpWebResponse)we.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        NetworkCredential nc = null;

                        // The credential prompt, building a new request and attaching the
                        // credentials all run inside DispatchService.Invoke. The loop continues
                        // only if the delegate set nc.
                        Helpers.DispatchService.Invoke(() =>
                        {
                            nc = OnShowNetAuthenticate(we.Response.ResponseUri);

                            if (nc != null)
                            {
                                var cache = new CredentialCache();
                                GetCreditalsAll(we.Response.ResponseUri, nc, ref cache);

                                // A WebRequest cannot be sent twice, so a fresh request is created
                                // before retrying with the credentials.
                                request = GetStatusRequest(referenceNumber, gateUrl);

                                request.UseDefaultCredentials = false;
                                request.Proxy.Credentials = request.Credentials = cache;
                            }
                        });

                        // The user cancelled the prompt or no handler is registered; the original
                        // WebException is rethrown unchanged.
                        if (nc == null)
                        {
                            throw;
                        }

                    }
                    else
                    {
                        throw;
                    }
                }
            } while (response == null);

            return null;
        }

        /// <summary>
        /// Static, so one handler serves every instance. It returns the credentials to use for the
        /// proxy URI, or null to give up.
        /// </summary>
        public static event ShowNetAuthenticateDialog ShowNetAuthenticate;

        private NetworkCredential OnShowNetAuthenticate(Uri uri)
        {
            if (ShowNetAuthenticate != null)
            {
                return ShowNetAuthenticate(uri);
            }

            return null;
        }


        /// <summary>
        /// Static hook for signing outside this class. A null or empty return tells Send to sign
        /// with the certificate itself.
        /// </summary>
        public static event GetSignedXml ExternalSigner;

        private string OnExternalSigner(X509Certificate2 certificate, string xml)
        {
            string signedXml = null;

            if (ExternalSigner != null)
            {
                Helpers.DispatchService.Invoke(() =>
                {
                    signedXml = ExternalSigner(certificate, xml);
                });
            }

            return signedXml;
        }

        /// <summary>
        /// The reference number is appended to the path as it is, with no URL encoding.
        /// </summary>
        private HttpWebRequest GetStatusRequest(string referenceNumber, string gateUrl)
        {
            var request = (HttpWebRequest)WebRequest.Create(gateUrl + "api/Storage/Status/" + referenceNumber);
            request.Method = "Get";
            request.Accept = "application/json";
            return request;
        }

        /// <summary>
        /// Records the start time before posting. It keeps an existing reference number when the
        /// gate returns none: a record holding "A" and a response without a number keeps "A", while
        /// a new number from the response always replaces it.
        /// </summary>
        private AzureStorageFiles SendInitUpload(string initUploadXml, string gateUrl, JpkReportRecord jpkReportRecord)
        {
            AzureStorageFiles asf = null;
            try
            {
                try
                {
                    jpkReportRecord.StartSendingDate = DateTime.Now;

                    asf = SendInitUpload(initUploadXml, gateUrl);

                    if ( string.IsNullOrEmpty(jpkReportRecord.ReferenceNumber) || !string.IsNullOrEmpty(asf?.ReferenceNumber) )
                    {
                        jpkReportRecord.ReferenceNumber = asf?.ReferenceNumber;
                    }
                }
                catch (SendException sex)
                {
                    // Code, message and Error state are set before the code-specific mapping, so
                    // any code not listed below leaves the record in Error.
                    jpkReportRecord.Code = sex.Code;
                    jpkReportRecord.Description = sex.Message;
                    jpkReportRecord.InternalState = JpkStatus.Error;

                    switch (sex.Code)
                    {
                        case 110:
                        case 111: //110 111 112 113 114 135 136 120
                        case 112:
                        case 113:
                        case 114:
                        case 120:
                        case 135:
                        case 136:
                            {
                                // These init-upload error codes are recorded as AuthorizationError
                                // so the record can be told apart from other failures.
                                jpkReportRecord.InternalState = JpkStatus.AuthorizationError;
                                break;
                            }

                        case 170:
                            {
                                // Same extraction as in SendWithAuthorizationData, but run on the
                                // exception message. A match marks the record Duplicate and keeps
                                // the original's number.
                                Regex regex = new Regex(@".*\s{0,4}Numer referencyjny oryginału(\sto)?\s*\:?\s*(?<REF_NR>[0-9A-Za-z\-]{10,50})\s*");
                                Match match = regex.Match(sex.Message);
                                jpkReportRecord.ReferenceNumber = match.Groups["REF_NR"].Value;

                                if (!string.IsNullOrEmpty(jpkReportRecord.ReferenceNumber))
                                {
                                    jpkReportRecord.InternalState = JpkStatus.Duplicate;
                                }
                                break;
                            }
                    }

                    throw;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the SendException above, is wrapped in a plain
                // Exception. Callers find the SendException and its Code only as InnerException.
                throw new Exception(string.Format("Błąd wysłania żądania uwierzytelniającego. \n{0}. \n{1}", ex.Message, ex.InnerException?.Message ?? ""), ex);
            }

            return asf;
        }

        /// <summary>
        /// The body is written again on every attempt, because a proxy retry replaces the request.
        /// StreamWriter with no encoding argument writes UTF-8.
        /// </summary>
        private AzureStorageFiles SendInitUpload(string initUploadXml, string gateUrl)
        {
            HttpWebRequest request = SendInitUploadRequest(gateUrl);

            HttpWebResponse response = null;
            do
            {
                response = null;
                try
                {
                    using (var requestStream = request.GetRequestStream())
                    {
                        using (var writer = new StreamWriter(requestStream))
                        {
                            writer.Write(initUploadXml);
                        }
                    }

                    using (response = (HttpWebResponse)request.GetResponse())
                    {
                        using (var stream = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                        {
                            return JsonConvert.DeserializeObject<AzureStorageFiles>(stream.ReadToEnd());
                        }
                    }
                }
                catch (WebException we)
                {
                    var badRequest = PrepareError(we);
                    if (badRequest != null)
                    {
                        // A 400 response with a parseable error body carries the gate's code,
                        // which the caller maps to a record state.
                        throw new SendException(badRequest.Message, we, badRequest.Errors, badRequest.Code);
                    }

                    if (we.Response != null && ((HttpWebResponse)we.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        NetworkCredential nc = null;

                        Helpers.DispatchService.Invoke(() =>
                        {
                            nc = OnShowNetAuthenticate(we.Response.ResponseUri);

                            if (nc != null)
                            {
                                var cache = new CredentialCache();
                                GetCreditalsAll(we.Response.ResponseUri, nc, ref cache);

                                request = SendInitUploadRequest(gateUrl);

                                request.UseDefaultCredentials = false;
                                request.Proxy.Credentials = request.Credentials = cache;
                            }
                        });

                        if (nc == null)
                        {
                            throw;
                        }

                    }
                    else
                    {
                        // Any other failure, such as a timeout or a non-400 status, is wrapped
                        // into a SendException without a gate body.
                        throw new SendException(we);
                    }
                }
            } while (response == null);

            return null;
        }

        /// <summary>
        /// Builds the POST to InitUploadSigned with an XML body and a JSON response.
        /// </summary>
        private static HttpWebRequest SendInitUploadRequest(string gateUrl)
        {
            // The query flag is added only when the URL is exactly the built-in test URL, so an
            // overriding JpkGateUrl never gets it, even when it points at a test gate.
            bool enableTestGateQualifiedSignatureValidation = gateUrl == SendResource.TestUrlService && IsTestGateJpkQualifiedSignatureValidationEnabled();
            string url = gateUrl + "api/Storage/InitUploadSigned";

            if (enableTestGateQualifiedSignatureValidation)
            {
                url += "?enableValidateQualifiedSignature=true";
            }

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/xml";
            request.Accept = "application/json";
            return request;
        }

        private static bool IsTestGateJpkQualifiedSignatureValidationEnabled()
        {
            var value = ConfigurationManager.AppSettings["JpkTestGateQualifiedSignatureValidationEnabled"];

            // A missing setting counts as enabled. "true" or "True" enables it; "false" or any
            // unparsable value disables it.
            return value == null || (bool.TryParse(value, out var result) && result);
        }

        /// <summary>
        /// Each upload entry from the gate supplies its own URL, method and headers. The matching
        /// local part file is streamed in 2048-byte chunks. A non-201 success status is only
        /// written to the console; error statuses make GetResponse throw, which is wrapped below.
        /// </summary>
        private void PutBlobs(AzureStorageFiles initUploadResponse, string pathToFolder, CancellationToken cancelToken)
        {
            try
            {
                var i = 0;
                foreach (var requestToUploadFile in initUploadResponse.RequestToUploadFileList)
                {
                    // Cancellation is checked only between files, never in the middle of one.
                    cancelToken.ThrowIfCancellationRequested();

                    var webRequest = (HttpWebRequest)WebRequest.Create(requestToUploadFile.Url);
                    webRequest.Method = requestToUploadFile.Method;

                    // Content-Type from the gate's header list is skipped and set through the
                    // property instead, since HttpWebRequest rejects that header through
                    // Headers.Add.
                    foreach (var header in requestToUploadFile.HeaderList.Where(x => x.Key != "Content-Type")) //nie wiem dlaczego nie chcial się wysłać z "Content-Type":"application/xml; charset=utf-8"
                    {
                        webRequest.Headers.Add(header.Key, header.Value);
                    }
                    webRequest.ContentType = "application/xml"; //WAŻNE: musi byc ustawiane wprost, jeżeli jest w nagłówku to wyrzuca wyjątek

                    using (var stream = webRequest.GetRequestStream())
                    {
                        using (var fileStream = new System.IO.FileStream(Path.Combine(pathToFolder, requestToUploadFile.FileName), System.IO.FileMode.Open))
                        {
                            byte[] data = new byte[2048];
                            int readByteCount;
                            while ((readByteCount = fileStream.Read(data, 0, data.Length)) > 0)
                            {
                                stream.Write(data, 0, readByteCount);
                            }
                        }
                    }

                    using (var response = (HttpWebResponse)webRequest.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.Created)
                        {
                            Console.WriteLine("Wysłano: {0}", requestToUploadFile.FileName);
                        }
                        else
                        {
                            Console.WriteLine("Błąd przy wysyłce: {0}", requestToUploadFile.FileName);
                        }
                    }

                    i++;

                    // Maps upload progress onto 60–95. With 4 files, the second one gives 60 +
                    // (int)(0.5 × 100 × 0.35) = 77, and the last one gives 95.
                    var progress = ((double)i) / initUploadResponse.RequestToUploadFileList.Count;
                    OnSendingProgress(60 + (int)(progress * 100 * 0.35));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Błąd wrzucenia plików na Azura. \n{0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// Posts the JSON-serialized FinishUploadFiles built from the init response. The status
        /// code is read but never checked; an error status throws from GetResponse and is wrapped
        /// below.
        /// </summary>
        private void FinishUpload(FinishUploadFiles finishUploadResponse, string gateUrl)
        {
            try
            {
                var webRequest = (HttpWebRequest)WebRequest.Create(gateUrl + "api/Storage/FinishUpload");
                webRequest.Method = "Post";
                webRequest.ContentType = "application/json";
                webRequest.Accept = "application/json";

                using (var streamWriter = new StreamWriter(webRequest.GetRequestStream()))
                {
                    string json = JsonConvert.SerializeObject(finishUploadResponse);
                    streamWriter.Write(json);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    var statusCode = response.StatusCode;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Błąd wysłania potwierdzenia kończącego wysyłkę. \n{0}", ex.Message), ex);
            }

        }

        #region Private methods
        /// <summary>
        /// Reads the whole body as UTF-8 and deserializes it with Json.NET; an empty body gives the
        /// type's default value.
        /// </summary>
        private T GetData<T>(HttpWebResponse response)
        {
            using (var stream = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
            {
                return JsonConvert.DeserializeObject<T>(stream.ReadToEnd());
            }
        }

        private string ToBase64(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Writes the zip next to the source as "name.xml.zip" and splits it, returning the paths
        /// of the parts. Each progress handler is attached only for its own step, so zipping
        /// reports 0–30 and splitting 30–60.
        /// </summary>
        private List<string> ZipAndSplit(string jpkPathAndFilename)
        {
            var compressionHelper = new CompressionHelper();
            var zc = new ZipClass();
            zc.CompressionProgress += new EventHandler<ProgressChangedEventArgs>(zc_CompressionProgress);

            zc.CreateZipFile(jpkPathAndFilename, jpkPathAndFilename + ".zip");

            zc.CompressionProgress -= new EventHandler<ProgressChangedEventArgs>(zc_CompressionProgress);
            compressionHelper.CompressionProgress += new EventHandler<ProgressChangedEventArgs>(ch_CompressionProgress);
            var splitedFiles = compressionHelper.SplitFile(jpkPathAndFilename + ".zip", 62914560, 6291456);//62914560B = 60 MB, 6291456B = 6 MB
            compressionHelper.CompressionProgress -= new EventHandler<ProgressChangedEventArgs>(ch_CompressionProgress);
            return splitedFiles;
        }

        /// <summary>
        /// Each part is encrypted into a ".aes" file, the plaintext part is deleted and the
        /// encrypted file is renamed back. The part names in the metadata therefore match the files
        /// PutBlobs later reads. Ordinal numbers start at 1; length and MD5 are taken from the
        /// encrypted file.
        /// </summary>
        private List<FileSignatureType> EncryptSplitedFiles(List<string> jpkSplitedFiles)
        {
            var result = new List<FileSignatureType>();
            for (int i = 0; i < jpkSplitedFiles.Count; i++)
            {
                var encryptedFile = jpkSplitedFiles[i] + ".aes";
                CryptographyHelper.AesEncrypt(jpkSplitedFiles[i], encryptedFile, aes256Key, aes256IV);
                File.Delete(jpkSplitedFiles[i]);
                File.Move(encryptedFile, jpkSplitedFiles[i]);

                var signFile = new FileSignatureType()
                {
                    OrdinalNumber = i + 1,
                    ContentLength = (int)new FileInfo(jpkSplitedFiles[i]).Length,
                    FileName = Path.GetFileName(jpkSplitedFiles[i]),
                    HashValue = new HashValueMD5Type()
                    {
                        Value = ToBase64(CryptographyHelper.GetMD5(jpkSplitedFiles[i]))
                    }
                };
                result.Add(signFile);
                OnSendingProgress(60 + (int)((double)i / (double)jpkSplitedFiles.Count * 0.2));
            }

            return result;
        }

        /// <summary>
        /// Serializes by the runtime type of obj through Utf8StringWriter; a null obj throws at
        /// GetType.
        /// </summary>
        public static string Serialize(object obj)
        {
            using (var writer = new Utf8StringWriter())
            {
                XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
                xmlSerializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }

        /// <summary>
        /// The order matters. A new AES key and IV come first, then the parts are zipped, split and
        /// encrypted with them, and the metadata records the RSA-encrypted key and plain IV. Each
        /// call therefore makes new parts and a new key, and metadata from an earlier call no
        /// longer matches the parts on disk.
        /// </summary>
        private InitUploadType CreateInitUpload(ControlType documentType, string jpkPathAndFilename, System.Security.Cryptography.RSAParameters rsaParameters, CancellationToken cancelToken, DaneAutoryzujace daneAutoryzujace = null)
        {
            cancelToken.ThrowIfCancellationRequested();

            aes256Key = CryptographyHelper.GenerateAES256Key();
            aes256IV = CryptographyHelper.GenerateAes256IV();

            var splitedFiles = ZipAndSplit(jpkPathAndFilename);

            cancelToken.ThrowIfCancellationRequested();

            var singleFilesSign = EncryptSplitedFiles(splitedFiles);

            cancelToken.ThrowIfCancellationRequested();

            var result = new InitUploadType()
            {
                DocumentType = documentType == ControlType.JPK ? InitUploadTypeDocumentType.JPK : InitUploadTypeDocumentType.JPKAH,
                EncryptionKey = new InitUploadTypeEncryptionKey()
                {
                    Value = ToBase64(CryptographyHelper.RSAEncrypt(aes256Key, rsaParameters))
                },
                DocumentList = new ArrayOfDocumentType()
            };
            result.DocumentList.Document = new ArrayOfDocumentTypeDocument()
            {
                FileName = Path.GetFileName(jpkPathAndFilename),
                HashValue = new DocumentTypeHashValue()
                {
                    Value = CryptographyHelper.GetSHA256(jpkPathAndFilename)
                },
                FormCode = GetDocumentTypeFormCode(GetXDocument(jpkPathAndFilename)),
                ContentLength = new FileInfo(jpkPathAndFilename).Length,
                FileSignatureList = new DocumentTypeFileSignatureList()
                {
                    Encryption = new ArrayOfFileSignatureTypeEncryption()
                    {
                        Item = new ArrayOfFileSignatureTypeEncryptionAES()
                        {
                            IV = new ArrayOfFileSignatureTypeEncryptionAESIV()
                            {
                                Value = ToBase64(aes256IV)
                            }
                        }
                    },
                    Packaging = new ArrayOfFileSignatureTypePackaging()
                    {
                        Item = new ArrayOfFileSignatureTypePackagingSplitZip()
                    },
                    FileSignature = singleFilesSign.ToArray(),
                    filesNumber = singleFilesSign.Count
                }
            };

            if (daneAutoryzujace != null)
            {
                cancelToken.ThrowIfCancellationRequested();
                string daneAutoryzujaceXml = Serialize(daneAutoryzujace);
                // The authorization XML is encrypted with the same key and IV as the parts, so the
                // gate decrypts it with the key from EncryptionKey.
                result.AuthData = ToBase64(CryptographyHelper.AesEncryptStringToBytes(daneAutoryzujaceXml, aes256Key, aes256IV));
            }

            return result;
        }

        /// <summary>
        /// Checks that the report XML exists, builds the metadata and serializes it. Every
        /// exception is wrapped into a plain Exception, including an OperationCanceledException
        /// from the token, which callers see only as InnerException.
        /// </summary>
        private string CreateInitUploadXML(ControlType documentType, string jpkPathAndFilename, System.Security.Cryptography.RSAParameters rsaParameters, CancellationToken cancelToken, DaneAutoryzujace daneAutoryzujace = null)
        {
            try
            {
                if (!File.Exists(jpkPathAndFilename))
                {
                    throw new Exception(string.Format("Nie można znaleźć pliku: \n'{0}'", jpkPathAndFilename));
                }

                var initUploadType = CreateInitUpload(documentType, jpkPathAndFilename, rsaParameters, cancelToken, daneAutoryzujace);
                cancelToken.ThrowIfCancellationRequested();
                return Serialize(initUploadType);
            }
            catch (Exception ex)
            {
                // Adds the inner message on a new line only when there is one, so the format does
                // not leave a dangling blank part.
                var exceptionInnerException = string.IsNullOrEmpty(ex.InnerException?.Message) ? "" : " \n" + ex.InnerException?.Message;
                throw new Exception(string.Format("Błąd przygotowania metadanych uwierzytelniających. \n{0}. {1}", ex.Message, exceptionInnerException), ex);
            }
        }

        private void zc_CompressionProgress(object sender, ProgressChangedEventArgs e)
        {
            // Zip progress 0–100 becomes 0–30; 50% reports (int)15.0 = 15.
            OnSendingProgress((int)(e.ProgressPercentage * 0.3));
        }

        private void ch_CompressionProgress(object sender, ProgressChangedEventArgs e)
        {
            // Split progress 0–100 becomes 30–60; 50% reports 30 + 15 = 45.
            OnSendingProgress(30 + (int)(e.ProgressPercentage * 0.3));
        }

        /// <summary>
        /// Takes the namespace from the root so the lookup works whatever namespace the root has. A
        /// missing Naglowek, KodFormularza or either attribute throws NullReferenceException.
        /// </summary>
        private DocumentTypeFormCode GetDocumentTypeFormCode(XDocument document)
        {
            XNamespace ns = document.Root.Name.Namespace;
            var formCode = document.Root.Element(ns + "Naglowek").Element(ns + "KodFormularza");

            return new DocumentTypeFormCode()
            {
                systemCode = formCode.Attribute("kodSystemowy").Value,
                schemaVersion = formCode.Attribute("wersjaSchemy").Value,
                Value = formCode.Value
            };
        }

        /// <summary>
        /// Parses only the start of the report so large files are not loaded whole. It reads
        /// 2048-character chunks until "&lt;/Podmiot1&gt;" appears, cuts just after that tag (11 is
        /// its length) and appends "&lt;/JPK&gt;" to close the root. The root element must
        /// therefore be JPK once prefixes are removed.
        /// </summary>
        private XDocument GetXDocument(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (StreamReader sr = new StreamReader(fs))
            {
                Int32 iBuffSize = 2048; // ~2kB
                Char[] cBuff = new Char[iBuffSize];
                String uploadXml = String.Empty;
                var headerEndIndex = -1;
                for (int readCount; headerEndIndex < 0 && (readCount = sr.Read(cBuff, 0, iBuffSize)) > 0;)
                {
                    // Removes namespace prefixes from tags, so "<tns:Naglowek>" becomes
                    // "<Naglowek>". The regex runs over the whole accumulated text each time, so a
                    // tag split across two chunks is still rewritten once both halves are present.
                    uploadXml = System.Text.RegularExpressions.Regex.Replace(uploadXml + new string(cBuff, 0, readCount), "(<\\s*\\/?)\\s*(\\w+):(\\w+)", "$1$3");
                    headerEndIndex = uploadXml.IndexOf("</Podmiot1>");
                }
                var tagHeader = uploadXml.Substring(0, headerEndIndex + 11) + "</JPK>";

                return XDocument.Parse(tagHeader);
            }
        }

        /// <summary>
        /// Returns the parsed JSON body only for a protocol error with HTTP 400; any other failure
        /// gives null. The response is disposed after reading.
        /// </summary>
        private BadRequest PrepareError(WebException webException)
        {
            if (webException.Status == WebExceptionStatus.ProtocolError)
            {
                if (webException.Response is HttpWebResponse response && response.StatusCode == HttpStatusCode.BadRequest)
                {
                    using (var webResponse = (HttpWebResponse)webException.Response)
                    {
                        using (var stream = new StreamReader(webResponse.GetResponseStream(), System.Text.Encoding.UTF8))
                        {
                            return JsonConvert.DeserializeObject<BadRequest>(stream.ReadToEnd());
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Registers the same credential for five authentication schemes on the URI, so whichever
        /// scheme the proxy asks for is answered. A null cache is created first; the result is
        /// given back both as return value and through ref.
        /// </summary>
        private CredentialCache GetCreditalsAll(Uri uri, NetworkCredential myCred, ref CredentialCache cache)
        {
            if (cache == null)
            {
                cache = new CredentialCache();
            }
            cache.Add(uri, "Basic", myCred);
            cache.Add(uri, "NTLM", myCred);
            cache.Add(uri, "Digest", myCred);
            cache.Add(uri, "Kerberos", myCred);
            cache.Add(uri, "Negotiate", myCred);
            return cache;
        }

        #endregion
    }
}
