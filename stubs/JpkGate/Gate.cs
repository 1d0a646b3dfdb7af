// Stand-in for the Ministry of Finance JPK gateway, not the gateway: does its work as SendService uses it.
//   POST api/Storage/InitUploadSigned  reads the InitUpload metadata: a valid enveloped signature or AuthData
//        (AES-encrypted DaneAutoryzujace) is required; the AES key is decrypted with this gate's private key.
//        Answers ReferenceNumber, TimeoutInSec, RequestToUploadFileList (blob URLs on this gate), or 400 with
//        Message/Code/Errors: 100 malformed metadata, 110 neither signed nor authorised, 120 invalid signature,
//        135 incomplete authorisation data.
//   PUT  upload/{ref}/{blob}            stores a part (201).
//   POST api/Storage/FinishUpload       decrypts, joins and unzips the parts and checks their MD5 and the SHA-256
//        of the document against the metadata.
//   GET  api/Storage/Status/{ref}       200 with the UPO; 300 unknown reference; 301 before FinishUpload;
//        410 parts not decryptable/not a zip; 411 a part missing or its MD5 wrong; 408 document hash/size wrong.
//   GET  certificate                   this gate's certificate (DER), whose public key encrypts the AES keys.
// The key pair and its self-signed certificate are made at start; nothing is fetched.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JpkGate
{
    public class Gate : IDisposable
    {
        static readonly XNamespace Ns = "http://e-dokumenty.mf.gov.pl";
        static readonly XNamespace AuthNs = "http://e-deklaracje.mf.gov.pl/Repozytorium/Definicje/Podpis/";

        readonly HttpListener listener = new HttpListener();
        readonly RSA privateKey;
        readonly Dictionary<string, GateSession> sessions = new Dictionary<string, GateSession>();

        public string Url { get; }
        /// <summary>The gate's certificate (public part).</summary>
        public X509Certificate2 Certificate { get; }

        public Gate(int port)
        {
            Url = "http://127.0.0.1:" + port + "/";
            var own = SelfSignedCertificate.Create("JpkGate stand-in");
            privateKey = (RSA)own.PrivateKey;
            Certificate = new X509Certificate2(own.RawData);
            listener.Prefixes.Add(Url);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("JpkGate: {0}", ex.Message);
                    context.Response.Abort();
                }
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/');
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            Console.WriteLine("JpkGate: {0} {1}", request.HttpMethod, path);
            switch (request.HttpMethod.ToUpperInvariant() + " " + path.Split('/')[0])
            {
                case "POST api" when path == "api/Storage/InitUploadSigned":
                    InitUpload(context, Encoding.UTF8.GetString(body.ToArray()));
                    break;
                case "PUT upload":
                    var parts = path.Split('/');
                    GateSession session;
                    if (parts.Length == 3 && sessions.TryGetValue(parts[1], out session) && session.Parts.ContainsKey(parts[2]))
                    {
                        // Any bytes are stored without checking the Content-MD5 header. Azure Blob
                        // storage, which the real upload URLs point to, rejects a PUT whose
                        // Content-MD5 does not match, but here a wrong hash shows up only later,
                        // as status 411 after FinishUpload.
                        session.Blobs[parts[2]] = body.ToArray();
                        Reply(context, 201, null);
                    }
                    else
                        Refuse(context, 300, "Nieprawidłowy numer referencyjny lub nazwa pliku", path);
                    break;
                case "POST api" when path == "api/Storage/FinishUpload":
                    var finish = JObject.Parse(Encoding.UTF8.GetString(body.ToArray()));
                    if (sessions.TryGetValue((string)finish["ReferenceNumber"] ?? "", out session))
                    {
                        // Verification runs at once inside FinishUpload, so the status is final
                        // when this request is answered. Code 301 is therefore seen only before
                        // FinishUpload, whereas the ministry's gateway processes the document in
                        // the background for a while.
                        session.Status = Verify(session);
                        Reply(context, 200, null);
                    }
                    else
                        Refuse(context, 300, "Nieprawidłowy numer referencyjny", (string)finish["ReferenceNumber"]);
                    break;
                case "GET api" when path.StartsWith("api/Storage/Status/"):
                    sessions.TryGetValue(path.Substring("api/Storage/Status/".Length), out session);
                    Reply(context, 200, session == null ? MakeStatus(300, "Nieprawidłowy numer referencyjny")
                        : session.Status ?? MakeStatus(301, "Dokument w trakcie przetwarzania, sprawdź wynik następnej weryfikacji dokumentu"));
                    break;
                case "GET certificate":
                    Reply(context, 200, Certificate.RawData, "application/pkix-cert");
                    break;
                default:
                    Reply(context, 404, new { Message = "Nie znaleziono: " + path });
                    break;
            }
        }

        void InitUpload(HttpListenerContext context, string xml)
        {
            var signedDocument = new XmlDocument { PreserveWhitespace = true };
            XElement init, document, signatureList;
            byte[] key, iv;
            try
            {
                signedDocument.LoadXml(xml);
                init = XElement.Parse(xml);
                document = init.Element(Ns + "DocumentList").Element(Ns + "Document");
                signatureList = document.Element(Ns + "FileSignatureList");
                key = privateKey.Decrypt(Convert.FromBase64String(init.Element(Ns + "EncryptionKey").Value), RSAEncryptionPadding.Pkcs1);
                iv = Convert.FromBase64String(signatureList.Element(Ns + "Encryption").Element(Ns + "AES").Element(Ns + "IV").Value);
                if (init.Name != Ns + "InitUpload" || !signatureList.Elements(Ns + "FileSignature").Any())
                    throw new FormatException("Brak elementu InitUpload lub listy plików");
            }
            catch (Exception ex)
            {
                Refuse(context, 100, "Błędny dokument metadanych (InitUpload)", ex.Message);
                return;
            }

            var signature = signedDocument.DocumentElement.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            var authData = (string)init.Element(Ns + "AuthData");
            if (signature.Count > 0)
            {
                var signedXml = new SignedXml(signedDocument);
                signedXml.LoadXml((XmlElement)signature[0]);
                // CheckSignature with no arguments checks the signature only against the key named
                // in its KeyInfo and validates no certificate of the signer. The ministry's
                // gateway also checks the signer's certificate.
                if (!signedXml.CheckSignature())
                {
                    Refuse(context, 120, "Nieprawidłowy podpis dokumentu metadanych", null);
                    return;
                }
            }
            else if (string.IsNullOrEmpty(authData))
            {
                Refuse(context, 110, "Dokument metadanych nie jest podpisany i nie zawiera danych autoryzujących", null);
                return;
            }
            else
            {
                var error = CheckAuthData(authData, key, iv);
                if (error != null)
                {
                    Refuse(context, 135, "Nieprawidłowe dane autoryzujące", error);
                    return;
                }
            }

            var session = new GateSession { ReferenceNumber = Guid.NewGuid().ToString("N"), Document = document, Key = key, IV = iv };
            foreach (var file in signatureList.Elements(Ns + "FileSignature"))
                session.Parts.Add(Guid.NewGuid().ToString("N"), file);
            sessions.Add(session.ReferenceNumber, session);
            Reply(context, 200, new
            {
                session.ReferenceNumber,
                TimeoutInSec = "900",
                RequestToUploadFileList = session.Parts.Select(p => new
                {
                    BlobName = p.Key,
                    FileName = p.Value.Element(Ns + "FileName").Value,
                    Url = Url + "upload/" + session.ReferenceNumber + "/" + p.Key,
                    Method = "PUT",
                    HeaderList = new[]
                    {
                        new { Key = "x-ms-blob-type", Value = "BlockBlob" },
                        new { Key = "Content-MD5", Value = p.Value.Element(Ns + "HashValue").Value }
                    }
                })
            });
        }

        /// <summary>Decrypts the AuthData and checks the identifier and names are there; null when they are.</summary>
        static string CheckAuthData(string authData, byte[] key, byte[] iv)
        {
            // Only the form of the data is checked: a 10-character NIP or an 11-character PESEL,
            // plus a non-blank first name and surname. The ministry's gateway compares the
            // authorisation data with the tax records.
            try
            {
                XElement data;
                using (var aes = Aes.Create())
                using (var decryptor = aes.CreateDecryptor(key, iv))
                {
                    var encrypted = Convert.FromBase64String(authData);
                    data = XElement.Parse(Encoding.UTF8.GetString(decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length)));
                }
                var nip = (string)data.Element(AuthNs + "NIP");
                var pesel = (string)data.Element(AuthNs + "PESEL");
                if (!(nip?.Length == 10 || pesel?.Length == 11))
                    return "Brak poprawnego NIP lub PESEL";
                if (string.IsNullOrWhiteSpace((string)data.Element(AuthNs + "ImiePierwsze")) || string.IsNullOrWhiteSpace((string)data.Element(AuthNs + "Nazwisko")))
                    return "Brak imienia lub nazwiska";
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>Joins what was received and checks it against the metadata; the status to give.</summary>
        object Verify(GateSession session)
        {
            var zip = new MemoryStream();
            foreach (var part in session.Parts.OrderBy(p => (int)p.Value.Element(Ns + "OrdinalNumber")))
            {
                var fileName = part.Value.Element(Ns + "FileName").Value;
                byte[] blob;
                if (!session.Blobs.TryGetValue(part.Key, out blob))
                    return MakeStatus(411, "Błąd podczas scalania dokumentu", "Brak pliku " + fileName);
                using (var md5 = MD5.Create())
                {
                    if (Convert.ToBase64String(md5.ComputeHash(blob)) != part.Value.Element(Ns + "HashValue").Value)
                        return MakeStatus(411, "Błąd podczas scalania dokumentu", "Niezgodny skrót MD5 pliku " + fileName);
                }
                try
                {
                    using (var aes = Aes.Create())
                    using (var decryptor = aes.CreateDecryptor(session.Key, session.IV))
                    {
                        var data = decryptor.TransformFinalBlock(blob, 0, blob.Length);
                        zip.Write(data, 0, data.Length);
                    }
                }
                catch (CryptographicException ex)
                {
                    return MakeStatus(410, "Przesłane pliki nie są prawidłowym archiwum ZIP", ex.Message);
                }
            }

            byte[] content;
            try
            {
                zip.Position = 0;
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Read))
                using (var entry = archive.Entries.Single().Open())
                {
                    var unpacked = new MemoryStream();
                    entry.CopyTo(unpacked);
                    content = unpacked.ToArray();
                }
            }
            catch (Exception ex)
            {
                return MakeStatus(410, "Przesłane pliki nie są prawidłowym archiwum ZIP", ex.Message);
            }

            var document = session.Document;
            var hash = Convert.ToBase64String(SHA256.Create().ComputeHash(content));
            if (hash != document.Element(Ns + "HashValue").Value || content.Length != (long)document.Element(Ns + "ContentLength"))
                return MakeStatus(408, "Dokument zawiera błędy uniemożliwiające jego przetworzenie", "Skrót SHA-256 lub długość dokumentu niezgodne z metadanymi");

            var formCode = document.Element(Ns + "FormCode");
            // The UPO built here is plain XML with no signature, unlike the gateway's UPO, which
            // the ministry signs.
            var upo = new XElement("Potwierdzenie",
                new XElement("NazwaPodmiotuPrzyjmujacego", "JpkGate (stand-in bramki JPK Ministerstwa Finansów)"),
                new XElement("NumerReferencyjny", session.ReferenceNumber),
                new XElement("Dokument",
                    new XElement("NazwaPliku", document.Element(Ns + "FileName").Value),
                    new XElement("SkrotDokumentu", hash),
                    new XElement("KodFormularza", formCode.Attributes(), formCode.Value),
                    new XElement("DataWplyniecia", DateTime.Now.ToString("s"))));
            return MakeStatus(200, "Przetwarzanie dokumentu zakończone poprawnie, pobierz UPO", null, upo.ToString());
        }

        static object MakeStatus(int code, string description, string details = null, string upo = null)
        {
            return new { Code = code.ToString(), Description = description, Details = details, Upo = upo, Timestamp = DateTime.Now };
        }

        static void Refuse(HttpListenerContext context, int code, string message, string error)
        {
            Reply(context, 400, new { Message = message, Code = code, Errors = error == null ? new string[0] : new[] { error } });
        }

        static void Reply(HttpListenerContext context, int statusCode, object body, string contentType = "application/json; charset=utf-8")
        {
            var data = body as byte[] ?? (body == null ? new byte[0] : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
