/*
 * Builds the request that finishes an upload. It takes the reference number from the init-upload
 * response and collects each listed file's blob name, keeping the same order. The parameterless
 * constructor leaves both properties null.
 */
using System.Collections.Generic;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    public class FinishUploadFiles
    {
        public string ReferenceNumber { get; set; }
        public List<string> AzureBlobNameList { get; set; }

        public FinishUploadFiles(AzureStorageFiles initUploadResponse)
        {
            this.ReferenceNumber = initUploadResponse.ReferenceNumber;

            AzureBlobNameList = new List<string>();
            foreach(RequestToUploadFileList requestToUploadFileList in initUploadResponse.RequestToUploadFileList)
            {
                AzureBlobNameList.Add(requestToUploadFileList.BlobName);
            }
        }

        public FinishUploadFiles()
        {;}
    }
}
