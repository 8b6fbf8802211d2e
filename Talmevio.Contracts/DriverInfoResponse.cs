/*
 * Reports whether a driver exists and gives a blob SAS URI.
 */
using System.ComponentModel.DataAnnotations;

namespace Talmevio.Contracts
{
    public class DriverInfoResponse
    {
        public bool Exists { get; set; }
        public string BlobSasUri { get; set; }
    }
}
