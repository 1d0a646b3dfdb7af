/*
 * Data shapes for an upload request: a reference number, a timeout held as text, and a list of
 * files, each with a blob name, target URL, HTTP method and key/value headers.
 */
using System.Collections.Generic;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    public class AzureStorageFiles
    {
        public string ReferenceNumber { get; set; }
        public string TimeoutInSec { get; set; }
        public List<RequestToUploadFileList> RequestToUploadFileList { get; set; }
    }

    public class HeaderList
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class RequestToUploadFileList
    {
        public string BlobName { get; set; }
        public string FileName { get; set; }
        public string Url { get; set; }
        public string Method { get; set; }
        public List<HeaderList> HeaderList { get; set; }
    }


}
