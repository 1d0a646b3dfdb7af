/*
 * Derives configuration file names from schema and report file names.
 */
using System;

namespace PrilaDex.JPK_SF.ApplicationLayer.Services
{
    public static class JPK_SF_FileNameService
    {
        /// <summary>
        /// Cuts the name at the last "_v" (case-insensitive) unless it starts there:
        /// "C:\s\JPK_v2.xsd" gives "C:\s\JPK.xsd.cfg", while "_v2.xsd" keeps its name.
        /// </summary>
        public static string GetSchemaConfigName(string schemaFileName)
        {
            var fName = System.IO.Path.GetFileNameWithoutExtension(schemaFileName);

            int indexOldVer = fName.LastIndexOf("_v", StringComparison.InvariantCultureIgnoreCase);
            if (indexOldVer > 0)
            {
                fName = fName.Substring(0, indexOldVer);
            }

            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(schemaFileName),
                fName + System.IO.Path.GetExtension(schemaFileName) + ".cfg");
        }

        public static string GetReportConfigName(string reportFileName)
        {
            return reportFileName + ".cfg";
        }

        public static string GetUIElementsConfigName()    => "UIElementsMap.cfg";
               
    }
}
