/*
 * Describes one generated report file and its sending progress: its location on disk, header data,
 * taxpayer identity, authorization choice, and the reference, code and description received while
 * sending. Metadata files are found either by a naming convention inside a given folder or through
 * the two stored file names. Clean deletes the packed parts beside the report and every metadata
 * candidate, then clears the stored metadata names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class JpkReportRecord
    {
        public ControlType Control { get; set; }
        public DateTime CreatedDate { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string FullFilePath { get; set; }
        public string FormCode { get; set; }
        public short FormVariant { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public JpkStatus InternalState { get; set; }
        public JpkSubmittingPurpose SubmittingPurpose { get; set; }
        public short? Sequence { get; set; }
        public string TaxPayerName { get; set; }
        public string TaxPayerNip { get; set; }
        public string TaxPayerPesel { get; set; }
        public string ImiePierwsze { get; set; }
        public string Nazwisko { get; set; }
        public bool OsobaFizyczna { get; set; }
        public string Email { get; set; }
        public string SystemCode { get; set; }
        public bool ContainsDeclaration { get; set; }
        public bool ContainsEvidence { get; set; }

        public AuthorizationType Authorization { get; set; }
        public JpkEpuapAction JpkEpuapAction { get; set; }
        public X509Certificate2 x509Certificate { get; set; }
        public string ReferenceNumber { get; set; }
        public DateTime? StartSendingDate { get; set; }
        public short Code { get; set; }
        public string Description { get; set; }
        public string MetadataFilename { get; set; }
        public string SignedMetadataFilename { get; set; }

        /// <summary>
        /// FileName is taken without an extension, and none is added here, e.g. FilePath C:\out and
        /// FileName JPK_1 give C:\out\JPK_1.
        /// </summary>
        public string GetFilePathWithoutExtension()
        {
            return Path.Combine(FilePath, FileName);
        }

        /// <summary>
        /// Returns only a name, not a path, e.g. JPK_1 gives JPK_1_metadata.xml;
        /// GetPossibleMetadataFilenameList joins it with a folder.
        /// </summary>
        public string GetMetadataFile()
        {
            return FileName + "_metadata.xml";
        }

        /// <summary>
        /// Files in which the metadata (signed outside the program) may be found.
        /// </summary>
        public List<string> GetPossibleMetadataFilenameList(string path)
        {
            // List order is priority: the stored signed file first, then the conventional names in
            // the given folder, then the stored unsigned file. Entries are not checked for
            // existence or duplicates.
            var list = new List<string>();
            if (!string.IsNullOrWhiteSpace(SignedMetadataFilename))
                list.Add(SignedMetadataFilename);
            // A blank path skips both conventional names; otherwise path D:\meta and FileName
            // JPK_1 add D:\meta\JPK_1_metadata.xml and D:\meta\JPK_1_metadata.xml.xades.
            if (!string.IsNullOrWhiteSpace(path))
            {
                list.Add(Path.Combine(path, GetMetadataFile()));
                list.Add(Path.Combine(path, GetMetadataFile() + ".xades"));
            }
            if (!string.IsNullOrWhiteSpace(MetadataFilename))
                list.Add(MetadataFilename);
            return list;
        }

        /// <summary>
        /// Removes the packed parts left beside the report by sending and, when a metadata folder is given,
        /// the metadata files kept there.
        /// </summary>
        public void Clean(string metadataPath)
        {
            // A blank FilePath or a folder that no longer exists skips the zip clean-up without
            // error.
            if (!string.IsNullOrEmpty(FilePath) && Directory.Exists(FilePath))
            {
                // The pattern matches JPK_1.xml.zip and any suffix after it, such as
                // JPK_1.xml.zip.001, but not the XML report itself.
                foreach (var file in Directory.GetFiles(FilePath, FileName + ".xml.zip*"))
                    File.Delete(file);
            }
            // Without a metadata folder, no metadata file is deleted and the stored names remain
            // set.
            if (!string.IsNullOrEmpty(metadataPath))
            {
                foreach (var file in GetPossibleMetadataFilenameList(metadataPath))
                {
                    // File.Delete does not throw for a missing file but does throw when the file's
                    // folder is missing, so the check also covers stored names that point into
                    // removed folders.
                    if (File.Exists(file))
                        File.Delete(file);
                }
                // Cleared so that later lookups do not return files that were just deleted.
                MetadataFilename = null;
                SignedMetadataFilename = null;
            }
        }
    }
}
