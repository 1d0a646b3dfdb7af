// Part of the JpkGate stand-in: makes an RSA-2048 key pair and a self-signed X.509 v3 certificate for it
// (DER written here, as Mono has no CertificateRequest); nothing is fetched.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace JpkGate
{
    public static class SelfSignedCertificate
    {
        static readonly byte[] Sha256WithRsa = { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B };
        static readonly byte[] RsaEncryption = { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 };
        static readonly byte[] CommonName = { 0x55, 0x04, 0x03 };
        static readonly byte[] Null = { 0x05, 0x00 };

        /// <summary>A certificate holding its private key, valid from yesterday for the given years.</summary>
        public static X509Certificate2 Create(string commonName, int years = 2)
        {
            var rsa = new RSACryptoServiceProvider(2048);
            var key = rsa.ExportParameters(false);
            var algorithm = Der(0x30, Der(0x06, Sha256WithRsa), Null);
            var name = Der(0x30, Der(0x31, Der(0x30, Der(0x06, CommonName), Der(0x0C, Encoding.UTF8.GetBytes(commonName)))));
            var publicKey = Der(0x30, Der(0x30, Der(0x06, RsaEncryption), Null),
                Der(0x03, new byte[] { 0 }, Der(0x30, Integer(key.Modulus), Integer(key.Exponent))));
            var tbs = Der(0x30, Der(0xA0, Integer(new byte[] { 2 })), Integer(Guid.NewGuid().ToByteArray().Take(8).ToArray()),
                algorithm, name, Der(0x30, Time(DateTime.UtcNow.AddDays(-1)), Time(DateTime.UtcNow.AddYears(years))), name, publicKey);
            var signature = rsa.SignData(tbs, CryptoConfig.MapNameToOID("SHA256"));
            var certificate = new X509Certificate2(Der(0x30, tbs, algorithm, Der(0x03, new byte[] { 0 }, signature)));
            return certificate.CopyWithPrivateKey(rsa);
        }

        static byte[] Time(DateTime utc)
        {
            return Der(0x17, Encoding.ASCII.GetBytes(utc.ToString("yyMMddHHmmss") + "Z"));
        }

        static byte[] Integer(byte[] value)
        {
            return Der(0x02, value[0] >= 0x80 ? new byte[] { 0 }.Concat(value).ToArray() : value);
        }

        static byte[] Der(byte tag, params byte[][] parts)
        {
            var body = parts.SelectMany(p => p).ToArray();
            var n = body.Length;
            var length = n < 0x80 ? new[] { (byte)n } : n < 0x100 ? new byte[] { 0x81, (byte)n } : new byte[] { 0x82, (byte)(n >> 8), (byte)n };
            return new[] { tag }.Concat(length).Concat(body).ToArray();
        }
    }
}
