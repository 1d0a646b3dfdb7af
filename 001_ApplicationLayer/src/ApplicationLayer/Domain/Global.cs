/*
 * Declares the enums shared across the domain and one signing delegate; several enum members carry
 * StringValue attributes holding display text, with empty text on the undefined members.
 */
using PrilaDex.JPK.ApplicationLayer.Helpers;
using System;
using System.Security.Cryptography.X509Certificates;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public enum AuthorizationType { Unknown = 0, Qualified, AuthorizationData, ePUAP }

    public enum ControlType { [StringValue("")] Undefined, [StringValue("Cykliczna")] JPK, [StringValue("Na żądanie")] JPKAH };

    public enum DateType { Date_NULL, [StringValue("Data wystawienia")] Issue, [StringValue("Data sprzedaży")] Sale, [StringValue("Data zakupu")] Purchase, [StringValue("Data wpływu")] Receive, [StringValue("Data wejścia do rejestru")] Include }

    public enum ExportStatus { Unknown, NoData, Completed, Failed, SilentNoData }

    public enum GateType { Unknown, Test, MF }

    public enum JpkEpuapAction { [StringValue("")] Undefined, [StringValue("Generate")] Generate, [StringValue("Send")] Send }

    /// <summary>
    /// Takes a certificate and an XML string and returns the signed XML as a string; the signing
    /// itself is done by whatever method is bound.
    /// </summary>
    public delegate String GetSignedXml(X509Certificate2 certificate, String xml);

}
