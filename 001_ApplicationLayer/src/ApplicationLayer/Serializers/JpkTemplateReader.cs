/*
 * Reads an XML template stored as a resource to choose a schema version for one report type, and
 * can also load that version's element-name-to-alias map. Candidate versions come from schema
 * nodes whose type attribute matches the report name and that carry both a date and a version.
 * They are ranked newest date first. The choice depends on JpkSchemaParams: the newest is used
 * when Recent is set, otherwise the reporting period decides. Aliases are then read from the
 * schema node named like "JPK_EWP(2)" for the chosen version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using PrilaDex.JPK.ApplicationLayer.Serializers.Models;

namespace PrilaDex.JPK.ApplicationLayer.Serializers
{
    public class JpkTemplateReader
    {
        private readonly JpkSchemaParams schemaParams;
        private Dictionary<string, string> aliases;
        private int schemaVersion;
        private readonly string templateName;
        private readonly string jpkName;

        public Dictionary<string, string> Aliases
        {
            get { return this.aliases; }
            private set { this.aliases = value; }
        }

        public int SchemaVersion
        {
            get { return this.schemaVersion; }
            private set { this.schemaVersion = value; }
        }

        public JpkTemplateReader(JpkSchemaParams chooser, string templateName, string jpkName, bool readAliases = true)
        {
            this.schemaParams = chooser;
            this.templateName = templateName;
            this.jpkName = jpkName;
            this.aliases = new Dictionary<string, string>();
            this.SchemaVersion = this.GetSchemaVersion();
            if (readAliases)
            {
                this.ReadAliases();
            }
        }

        /// <summary>
        /// Runs from the constructor, so SchemaVersion is fixed before ReadAliases builds its
        /// XPath. Nodes lacking a date or version attribute are skipped. Two nodes with the same
        /// date make Add throw. If no node qualifies, First() throws InvalidOperationException.
        /// </summary>
        private int GetSchemaVersion()
        {
            var dictionary = new Dictionary<DateTime, int>();
            var template = SerializerResource.ResourceManager.GetString(this.templateName);
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(template);
            var xpath = "/template/schema[@type='" + jpkName + "']";
            var xmlNodeList = xmlDocument.SelectNodes(xpath);
            if (xmlNodeList != null)
            {
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    var dateNode = xmlNode.Attributes.GetNamedItem("date");
                    var versionNode = xmlNode.Attributes.GetNamedItem("version");
                    if (dateNode != null && versionNode != null)
                    {
                        dictionary.Add(DateTime.Parse(dateNode.Value), int.Parse(versionNode.Value));
                    }
                }
            }
            // Newest date first, so First() is the latest version and Last() is the oldest.
            var ordered = dictionary.OrderByDescending(pair => pair.Key);
            if (this.ShouldChooseTheLastesVersion())
            {
                return ordered.First().Value;
            }

            return this.CheckIfSchemaParamsAffectVersion(ordered);
        }

        /// <summary>
        /// Walks the versions from newest to oldest. It stops at the first entry dated on or before
        /// the period, or at the entry whose version is one below the latest. Example: entries (3,
        /// newest), (2), (1), with a period older than the dates of 3 and 2: entry 3 fails both
        /// tests, and entry 2 matches previousVersion, so the result is 2.
        /// </summary>
        private int CheckIfSchemaParamsAffectVersion(IOrderedEnumerable<KeyValuePair<DateTime, int>> items)
        {
            var latestVersion = items.First().Value;
            var previousVersion = latestVersion - 1;
            if (this.schemaParams != null)
            {
                foreach (var keyValuePair in items)
                {
                    if (keyValuePair.Key <= this.schemaParams.Period)
                        return keyValuePair.Value;
                    if (keyValuePair.Value == previousVersion)
                        return keyValuePair.Value;
                }
            }

            // Reached with null parameters, or when no entry matched; this returns the oldest
            // version.
            return items.Last().Value;
        }

        private void ReadAliases()
        {
            var template = SerializerResource.ResourceManager.GetString(this.templateName);
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(template);
            // For jpkName "JPK_EWP" and version 2, this produces
            // "/template/schema[@name='JPK_EWP(2)']/element/element".
            var xpath = string.Format("/template/schema[@name='{0}']/element/element", string.Format(
                string.Format("{0}({1})", this.jpkName, this.SchemaVersion), new object[0]));
            var xmlNodeList = xmlDocument.SelectNodes(xpath);
            if (xmlNodeList == null) return;
            foreach (XmlNode xmlNode in xmlNodeList)
            {
                var nameNode = xmlNode.Attributes.GetNamedItem("name");
                var aliasNode = xmlNode.Attributes.GetNamedItem("alias");
                // Nodes without both name and alias are ignored; a repeated name makes Add throw.
                if (nameNode != null && aliasNode != null)
                {
                    this.Aliases.Add(nameNode.Value, aliasNode.Value);
                }
            }
        }

        private bool ShouldChooseTheLastesVersion()
        {
            // Without parameters this is false, and CheckIfSchemaParamsAffectVersion then falls
            // back to the oldest version.
            return schemaParams != null && schemaParams.Recent;
        }
    }
}
