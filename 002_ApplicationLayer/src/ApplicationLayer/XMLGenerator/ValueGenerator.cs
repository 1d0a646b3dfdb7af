using System.Xml.Serialization;
using PrilaDex.JPK_SF.ApplicationLayer.DTO;
using DevExpress.Spreadsheet;

namespace PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator
{
    public enum AddSubtractState
    {
        StartPlusInc,
        StartMinusInc,
        MaxMinusInc,
        MinPlusInc
    }

    public enum XmlSchemaWhiteSpace
    {
        Preserve,
        Replace,
        Collapse
    }
}
