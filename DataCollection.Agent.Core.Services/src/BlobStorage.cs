/*
 * Uploads a local file to Azure Blob Storage in blocks and downloads a blob as a stream, using
 * shared access strings requested from the presentation service. GetSharedAccessString asks that
 * service for a read or write string. UploadFileIntoAzureBlob takes a write string that points at
 * a container, sends the file as numbered Put Block requests and then commits them with one Put
 * Block List request. GetFileFromAzureBlob requests a read string for a named blob and uses it
 * directly as the download URL. All HTTP traffic goes through the shared BlobStorageHelper client,
 * and failures that the code checks are reported through ServiceResult error fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Net.Http;

using System.Threading.Tasks;

using Newtonsoft.Json;

using DataCollection.Agent.Core.Common.Instrumentation;
using DataCollection.Agent.Core.Contracts;

namespace DataCollection.Agent.Core.Services
{
    /// <summary>
    /// Holds no state, so every call builds its own URIs and buffers and one instance can serve any
    /// number of operations.
    /// </summary>
    public class BlobStorage
    {
        /// <summary>
        /// Returns an empty string when the service reports a nonzero ErrorCode or gives no answer,
        /// so callers must test for empty before using the result.
        /// </summary>
        public async Task<string> GetSharedAccessString(string accessType, string blobName = "", int timeout = 30)
        {
            string MyResult = String.Empty;

            string MyUri = string.Empty;
            // The access type goes into the path and an optional blob name into the query:
            // ("read", "a.dat") gives SharedAccessString\read?blob_name=a.dat, and ("write") alone
            // gives SharedAccessString\write.
            if (!String.IsNullOrEmpty(blobName))
            {
                MyUri = String.Format("SharedAccessString\\{0}?blob_name={1}", accessType, blobName);
            }
            else
            {
                MyUri = String.Format("SharedAccessString\\{0}", accessType);
            }

            ServiceResult<string> MyServiceResult =
                JsonConvert.DeserializeObject<ServiceResult<string>>(await PresentationServiceHelper.Instance.Get(MyUri));
            if (MyServiceResult != null && MyServiceResult.ErrorCode == 0)
            {
                MyResult = MyServiceResult.Data;
            }
            
            return MyResult;
        }

        /// <summary>
        /// Data becomes true only after every block and the block list were answered with 201
        /// Created. An empty sharedAccessString returns the untouched result, so Data stays false
        /// and callers that test Data treat it as a failure.
        /// </summary>
        public async Task<ServiceResult<Boolean>> UploadFileIntoAzureBlob(string filePath, string sharedAccessString, string blobName)
        {
            ServiceResult<Boolean> MyResult = new ServiceResult<bool>();

            if (!String.IsNullOrEmpty(sharedAccessString))
            {
                // The access string may arrive wrapped in JSON quotes, so all double quotes are
                // stripped before it is parsed as a URI.
                string MyWithoutQuotes = sharedAccessString.Replace("\"", "");
                Uri MyUri = new Uri(MyWithoutQuotes);

                string MyQuery = MyUri.Query;

                string MyBlobContainerUri = MyWithoutQuotes.Substring(0, MyWithoutQuotes.Length - MyQuery.Length);

                List<string> MyBlockList = new List<String>();
                int MyBlockSize = 1024 * 1024 * 4; // 4MB

                byte[] MyFileReadBuffer = new byte[MyBlockSize];
                byte[] MyReadBuffer = new byte[MyBlockSize];
                if (File.Exists(filePath))
                {
                    using (FileStream MyFileStream = File.OpenRead(filePath))
                    {
                        // With integer division, only files shorter than 10000 full blocks pass.
                        // Block indices therefore stay within 0 to 9999, so every d4 id keeps the
                        // same four-digit length, which Azure requires of all block ids in one
                        // blob.
                        if (MyFileStream.Length / MyBlockSize >= 10000) // There is no need for more than 10000 blocks.
                        {
                            DataCollectionAgentEventSource.Log.Failure(String.Format("Unable to upload file to blob storage. The file is to large! Total lenght {0}", MyFileStream.Length));
                            MyResult.SetError(-1, "Upload to blob storage failed", String.Format("Unable to upload file to blob storage. The file is to large! Total lenght {0}", MyFileStream.Length));
                            return MyResult;
                        }

                        int MyBlockIndex = 0;
                        int MyBytesRead = MyFileStream.Read(MyFileReadBuffer, 0, MyBlockSize);
                        // Each pass sends the bytes of one Read, so a 10 MB file gives blocks of 4
                        // MB, 4 MB and 2 MB with ids 0000, 0001 and 0002. A short Read only makes
                        // a smaller block, and the loop ends when Read returns 0. An empty file
                        // sends no blocks and commits an empty BlockList.
                        while (MyBytesRead > 0)
                        {
                            // Each block is sent from its own array, trimmed to the bytes read so
                            // the last block carries no leftover bytes from the previous pass.
                            MyReadBuffer = new byte[MyBlockSize];
                            MyFileReadBuffer.CopyTo(MyReadBuffer, 0);

                            if (MyBytesRead != MyBlockSize)
                            {
                                Array.Resize(ref MyReadBuffer, MyBytesRead);
                            }
                            string MyBlockIndexString = MyBlockIndex.ToString("d4");
                            MyBlockList.Add(MyBlockIndexString);

                            // The block id is base64 of the four-digit index, so 0000 becomes
                            // MDAwMA==. The access query is kept, and comp=block is appended with
                            // &.
                            string MyFullUri = string.Format("{0}/{1}{2}&comp=block&blockid={3}", MyBlobContainerUri, blobName, MyQuery, Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(MyBlockIndexString)));
                            HttpResponseMessage MyHttpResponseMessage = await BlobStorageHelper.Instance.PutByteArrayContent(
                                MyFullUri,
                                new ByteArrayContent(MyReadBuffer));
                            // A status other than 201 Created stops the upload before the commit,
                            // leaving the blocks already sent uncommitted.
                            if (MyHttpResponseMessage.StatusCode != HttpStatusCode.Created)
                            {
                                DataCollectionAgentEventSource.Log.Failure(string.Format("Unable to upload file to blob storage. {0}", MyHttpResponseMessage.ReasonPhrase));
                                MyResult.SetError(-1, "Upload to blob storage failed", MyHttpResponseMessage.ReasonPhrase);
                                return MyResult;
                            }

                            MyBlockIndex++;
                            MyBytesRead = MyFileStream.Read(MyFileReadBuffer, 0, MyBlockSize);
                        }
                    }

                    string MyCommitBlockListQuery = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><BlockList>{0}</BlockList>";

                    string MyCommitBlockList = string.Empty;
                    // The Latest entries follow upload order, which is the order in which the
                    // blob's content is assembled.
                    foreach (string MyItem in MyBlockList)
                    {
                        MyCommitBlockList = string.Format("{0}<Latest>{1}</Latest>", MyCommitBlockList, Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(MyItem)));
                    }
                    MyCommitBlockListQuery = String.Format(MyCommitBlockListQuery, MyCommitBlockList);

                    // Commit blocks by posting the blocklist
                    string MyCommitListFullUri = string.Format("{0}/{1}{2}&comp=blockList", MyBlobContainerUri, blobName, MyQuery);
                    // Put Block List with comp=blockList makes the listed blocks the blob's
                    // content, and it too must answer 201 Created.
                    HttpResponseMessage MyCommitListHttpResponseMessage = await BlobStorageHelper.Instance.PutByteArrayContent(
                        MyCommitListFullUri,
                        new ByteArrayContent(Encoding.UTF8.GetBytes(MyCommitBlockListQuery)));
                    if (MyCommitListHttpResponseMessage.StatusCode != HttpStatusCode.Created)
                    {
                        DataCollectionAgentEventSource.Log.Failure(string.Format("Unable to commit file to blob storage. {0}", MyCommitListHttpResponseMessage.ReasonPhrase));
                        MyResult.SetError(-1, "Upload to blob storage failed", MyCommitListHttpResponseMessage.ReasonPhrase);
                        return MyResult;
                    }
                    MyResult.Data = true;
                }
                else
                {
                    MyResult.SetError(-1, "Upload to blob storage failed", String.Format("File not found {0}", filePath));
                }
            }

            return MyResult;
        }

        /// <summary>
        /// The read access string is requested for DownloadBlobname and used as the whole request
        /// URL, so the service must return a blob-level URL with its query.
        /// </summary>
        public async Task<ServiceResult<Stream>> GetFileFromAzureBlob(DatasourceExportItem datasourceExportItem)
        {
            ServiceResult<Stream> MyResult = new ServiceResult<Stream>();

            string MySharedAccessString = await this.GetSharedAccessString("read", datasourceExportItem.DownloadBlobname);

            HttpResponseMessage MyHttpResponseMessage = await BlobStorageHelper.Instance.Get(MySharedAccessString);
            if (MyHttpResponseMessage.StatusCode == HttpStatusCode.OK)
            {
                // On 200 OK the caller receives the response content stream to read. Any other
                // status gives no stream, only the error code and the reason phrase.
                MyResult.Data = await MyHttpResponseMessage.Content.ReadAsStreamAsync();
            }
            else
            {
                MyResult.ErrorCode = 12;
                MyResult.ErrorMessage = MyHttpResponseMessage.ReasonPhrase;
            }

            return MyResult;
        }
    }
}
