/*
 * Source and target documents of an import, with the source elements chosen; the list starts empty
 * rather than null.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Parametry importu elementów z innego sprawozdania
    /// </summary>
    public class JPK_SF_ImportSFParam
    {
        public XDocument DocumentSource { get; set; }

        public XDocument DocumentTarget { get; set; }

        public List<JPK_SF_ImportSourceElementParam> SourceElemPaths { get; set; } = new List<JPK_SF_ImportSourceElementParam>();
    }
}
