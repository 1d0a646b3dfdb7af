/*
 * Exception whose fixed Polish message reports a failure writing report data to an XML file.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class SaveDataException : Exception
    {
        public SaveDataException() : base("Błąd zapisu danych JPK do pliku XML.") { }
    }
}
