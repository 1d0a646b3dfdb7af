using System.Text.RegularExpressions;

namespace PrilaDex.JPK_SF.ApplicationLayer.Extensions
{
    public static class XPathExtensions
    {
        private static readonly Regex IndexRegex = new Regex(@"\[[0-9]+\]");
        private static readonly Regex LastIndexRegex = new Regex(@"\[([0-9]+)\]$");

        /// <summary>
        /// Usuwa indeksy wystąpień ([n]) ze ścieżki XPath
        /// </summary>
        public static string RemoveIndexesFromXPath(this string xPath)
        {
            return xPath == null ? null : IndexRegex.Replace(xPath, string.Empty);
        }

        /// <summary>
        /// Indeks wystąpienia ostatniego elementu ścieżki XPath (0 gdy brak)
        /// </summary>
        public static int GetLastElementIndexFromXPath(this string xPath)
        {
            var match = xPath == null ? null : LastIndexRegex.Match(xPath);
            return match != null && match.Success ? int.Parse(match.Groups[1].Value) : 0;
        }

        /// <summary>
        /// Nazwa (bez prefiksu i indeksu) ostatniego elementu ścieżki XPath
        /// </summary>
        public static string GetLastElementFromXPath(this string xPath)
        {
            if (xPath == null)
                return null;
            var last = xPath.RemoveIndexesFromXPath().TrimEnd('/');
            last = last.Substring(last.LastIndexOf('/') + 1);
            return last.Substring(last.IndexOf(':') + 1);
        }
    }
}
