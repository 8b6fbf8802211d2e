// Stand-in for the print service's cloud: where print job files are uploaded, in blob storage
// served by Azurite (see start.sh).
using System;
using System.Threading.Tasks;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Sas;
using Microsoft.Extensions.Configuration;

namespace Cloud.Services
{
    /// <summary>
    /// One blob per job, named by the job's id, in the Storage:Container container (printjobs) of
    /// Azurite's development account at Storage:BlobEndpoint.
    /// </summary>
    public sealed class JobBlobs
    {
        // Azurite's well-known development account; its key is public.
        private const string DevAccountName = "devstoreaccount1";
        private const string DevAccountKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        private readonly BlobContainerClient _container;

        public JobBlobs(IConfiguration configuration)
        {
            var endpoint = configuration["Storage:BlobEndpoint"] ?? "http://127.0.0.1:10000/devstoreaccount1";
            var connectionString = $"DefaultEndpointsProtocol=http;AccountName={DevAccountName};AccountKey={DevAccountKey};BlobEndpoint={endpoint};";
            _container = new BlobServiceClient(connectionString).GetBlobContainerClient(configuration["Storage:Container"] ?? "printjobs");
        }

        /// <summary>
        /// A SAS URI that may create, write and read the job's blob for an hour.
        /// </summary>
        public async Task<Uri> CreateUploadUriAsync(string jobId)
        {
            await _container.CreateIfNotExistsAsync();
            return _container.GetBlobClient(jobId).GenerateSasUri(
                BlobSasPermissions.Create | BlobSasPermissions.Write | BlobSasPermissions.Read, DateTimeOffset.UtcNow.AddHours(1));
        }

        /// <summary>
        /// The uploaded file, or null when there is none.
        /// </summary>
        public async Task<byte[]> ReadAsync(string jobId)
        {
            try
            {
                var content = await _container.GetBlobClient(jobId).DownloadContentAsync();
                return content.Value.Content.ToArray();
            }
            catch (RequestFailedException exception) when (exception.Status == 404)
            {
                return null;
            }
        }
    }
}
