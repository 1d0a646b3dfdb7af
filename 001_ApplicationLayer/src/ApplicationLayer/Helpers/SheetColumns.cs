/*
 * Maps a column key to a tuple of its uint index and the .NET type of the values in that column.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace PrilaDex.JPK.ApplicationLayer.Helpers
{
    public class SheetColumns : Dictionary<string, (uint index, Type type)>
    {
    }
}
