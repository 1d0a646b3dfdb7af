// Stand-in for the maker's PrilaDex.Internal.Tools.CryptographyHelper (not the maker's code): the AES-256,
// RSA, MD5, SHA-256 and enveloped XML signature calls SendService makes to pack a JPK for the gateway.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace PrilaDex.Internal.Tools
{
    public static class CryptographyHelper
    {
        public static byte[] GenerateAES256Key()
        {
            using (var aes = CreateAes())
            {
                aes.GenerateKey();
                return aes.Key;
            }
        }

        public static byte[] GenerateAes256IV()
        {
            using (var aes = CreateAes())
            {
                aes.GenerateIV();
                return aes.IV;
            }
        }

        /// <summary>AES-256-CBC (PKCS#7) encryption of a file into another file.</summary>
        public static void AesEncrypt(string inputFile, string outputFile, byte[] key, byte[] iv)
        {
            using (var aes = CreateAes())
            using (var input = File.OpenRead(inputFile))
            using (var output = File.Create(outputFile))
            using (var crypto = new CryptoStream(output, aes.CreateEncryptor(key, iv), CryptoStreamMode.Write))
            {
                input.CopyTo(crypto);
            }
        }

        public static byte[] AesEncryptStringToBytes(string text, byte[] key, byte[] iv)
        {
            using (var aes = CreateAes())
            using (var encryptor = aes.CreateEncryptor(key, iv))
            {
                var data = Encoding.UTF8.GetBytes(text);
                return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        /// <summary>RSA encryption with PKCS#1 v1.5 padding under the given public key.</summary>
        public static byte[] RSAEncrypt(byte[] data, RSAParameters rsaParameters)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(rsaParameters);
                return rsa.Encrypt(data, false);
            }
        }

        public static byte[] GetMD5(string fileName)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(fileName))
            {
                return md5.ComputeHash(stream);
            }
        }

        /// <summary>SHA-256 of a file, Base64.</summary>
        public static string GetSHA256(string fileName)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(fileName))
            {
                return Convert.ToBase64String(sha.ComputeHash(stream));
            }
        }

        /// <summary>Signs the document with an enveloped XML signature (RSA-SHA256) made with the certificate's
        /// private key, the certificate in KeyInfo; returns the signed document's text.</summary>
        public static string SignXml(XmlDocument document, X509Certificate2 certificate)
        {
            var signedXml = new SignedXml(document) { SigningKey = certificate.PrivateKey };
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            var reference = new Reference(string.Empty) { DigestMethod = SignedXml.XmlDsigSHA256Url };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.KeyInfo = new KeyInfo();
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
            signedXml.ComputeSignature();
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            return document.OuterXml;
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.KeySize = 256;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }
    }
}
