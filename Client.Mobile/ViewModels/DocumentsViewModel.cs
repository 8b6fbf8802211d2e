/*
 * Uploads a print job's file content straight to blob storage through the SAS URI carried in the
 * print response, then tells the server to process that print job through the authenticated web
 * client inherited from the base view model.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Client.Mobile.Authentication;
using Client.Mobile.Models;

namespace Client.Mobile.ViewModels
{
    public class DocumentsViewModel : CollectionBaseViewModel<UniqueDocument>, IDocumentsViewModel
    {
        public DocumentsViewModel(
            ITokenAccessor<UserTokenAccessor> userTokenAccessor,
            IMessageHandlerFactory<UniqueDocument> documentServiceFactory) : base(userTokenAccessor, documentServiceFactory)
        {
        }

        public async Task UploadDocumentAsync(PrintDocumentResponse response, Stream stream)
        {
            var blobClientOptions = new BlobClientOptions(BlobClientOptions.ServiceVersion.V2020_08_04);
            blobClientOptions.Diagnostics.IsLoggingEnabled = false;

            var blobClient = new BlobClient(
                new Uri(response.BlobSasUri),
                blobClientOptions);

            // Passing true allows an existing blob at that URI to be overwritten; the process
            // request is sent only after the upload completes, so an exception from the upload
            // skips it.
            await blobClient.UploadAsync(stream, true);

            await AuthWebClient.PostAsync("document/process", response.PrintJobId, CancellationToken.None);
        }
    }
}
