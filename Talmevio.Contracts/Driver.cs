using Talmevio.Abstractions;
using Talmevio.DataAccess.Abstractions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Serialization;

namespace Talmevio.Contracts
{

    /// <summary>
    /// Data version 1.0 of the driver document.
    /// </summary>
    [DataVersion(1, 0)]
    public class Driver : DocumentBase, IDataVersion
    {
        public string DriverArchive { get; set; }
        public long FileSize { get; set; }

        /// <summary>
        /// Size in mebibytes rounded to two decimals, for example 5,242,880 bytes gives 5.00.
        /// </summary>
        public decimal FileSizeMb => Math.Round(Convert.ToDecimal(FileSize) / 1048576.00m, 2);  // 1024*1024

        /// <summary>
        /// The main driver file in the driver archive
        /// </summary>
        public string DriverFile { get; set; }

        /// <summary>
        /// Version of this driver as read from storage.
        /// </summary>
        public DataVersion DataVersion { get; set; }

        /// <summary>
        /// When this file was created/registered
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Currently calculated with SHA 512
        /// </summary>
        public string ContentChecksum { get; set; }

        /// <summary>
        /// The different locales installed in this driver file
        /// </summary>
        public List<string> Locales { get; set; } = new List<string>();

        /// <summary>
        /// The current deployments of this driver
        /// </summary>
        public List<Deployment> Deployments { get; set; } = new List<Deployment>();
    }
}
