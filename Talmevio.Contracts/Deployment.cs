using System.Collections.Generic;
using System;
using System.Linq;

namespace Talmevio.Contracts
{
    /// <summary>
    /// Companion object to driver. 
    /// Driver holds the actualy driver, which may contain multiple deployments. 
    /// </summary>
    public class Deployment
    {
        /// <summary>
        /// Backing fields for setters that normalize their input.
        /// </summary>
        private string _brand;
        private string _version;
        private string _printProcessor;

        /// <summary>
        /// The id, which in the database is made of DriverId + unique
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// The driver identifier, which is a guid on talmevio.Drivers.Manufacturer
        /// </summary>
        public string DriverId { get; set; }

        /// <summary>
        /// Operating system version as targeted by this driver
        /// </summary>
        public TargetEnvironment TargetEnvironment { get; set; }

        /// <summary>
        /// Marketable model name (vendor and/or CUPS driver model name)
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Should we use the driver file to print, or should we use ipp:// with the default Microsoft IPP driver
        /// </summary>
        public bool IsIppEveryWhere
        {
            get
            {
                // A real driver's DriverId is a Guid; any other id counts as IPP Everywhere.
                return !Guid.TryParse(DriverId, out _);
            }
        }

        /// <summary>
        /// The driver version as returned by the manufacturer
        /// </summary>
        public string Version
        {
            get => _version;
            set
            {
                // Null becomes an empty string so the getter never returns null.
                if (string.IsNullOrEmpty(value))
                {
                    _version = "";
                    return;
                }

                if (value.Contains("/"))
                {
                    
                    try
                    {
                        var versionstrings = value.Split(new []{ ',' }, StringSplitOptions.RemoveEmptyEntries);
                        // An unparsable date leaves DateTime.MinValue, which gives "0001-01-01".
                        DateTime.TryParse(versionstrings[0], out var date);
                        var versionString = versionstrings[1];
                        _version = $"{date:yyyy-MM-dd},{versionString}";
                    }
                    catch
                    {
                        _version = value.Replace("/", "-");
                    }
                }
                else
                {
                    _version = value;
                }
            }
        }

        /// <summary>
        /// The shared identification part of the marketable name of the printer
        /// </summary>
        public string Brand
        {
            get => _brand;
            // Normalized to title case. A null brand is passed straight to ToTitleCase.
            set => _brand = value.ToTitleCase();
        }

        public string PrintProcessor
        {
            get => _printProcessor;
            // An empty or null print processor defaults to "winprint".
            set => _printProcessor = string.IsNullOrEmpty(value) ? "winprint" : value;
        }

        /// <summary>
        /// The oaps configurations attached to this deployment (this deployment is used on the oaps) 
        /// </summary>
        public List<string> OapsIds { get; set; } = new List<string>();

        /// <summary>
        /// Simple constructor used throughout TALMEVIO
        /// </summary>
        public Deployment()
        {

        }

        /// <summary>
        /// Turns a target OS version string into a TargetEnvironment; null is treated as empty.
        /// </summary>
        public Deployment(string driverId, string brand, string model, string version, string printProcessor, string targetOsVersion) : this(driverId, brand, model, version, printProcessor, (targetOsVersion ?? "").CreateTargetEnvironmentFromTargetOsVersion())
        {

        }

        /// <summary>
        /// Created a new deployment
        /// </summary>
        /// <param name="driverId"></param>
        /// <param name="brand"></param>
        /// <param name="model"></param>
        /// <param name="version"></param>
        /// <param name="printProcessor"></param>
        /// <param name="targetEnvironment"></param>
        public Deployment(string driverId, string brand, string model, string version, string printProcessor, TargetEnvironment targetEnvironment)
        {
            // The id is the driver id plus an upper-case Guid, unique per deployment of the same
            // driver.
            Id = driverId + "_" + Guid.NewGuid().ToString().ToUpper();
            DriverId = driverId;
            Brand = brand;
            Model = model;
            Version = version;
            PrintProcessor = printProcessor;
            TargetEnvironment = targetEnvironment;
        }

        /// <summary>
        /// Updates the currently viewed properties with the new property values
        /// </summary>
        /// <param name="deployment"></param>
        public void Update(Deployment deployment)
        {
            // Id and OapsIds are kept. The target environment is changed in place, so it must not
            // be null on either side.
            Brand = deployment.Brand;

            DriverId = deployment.DriverId;
            Model = deployment.Model;
            PrintProcessor = deployment.PrintProcessor;
            TargetEnvironment.Target = deployment.TargetEnvironment.Target;
            TargetEnvironment.CupsVersion = deployment.TargetEnvironment.CupsVersion;
            Version = deployment.Version;
        }

        public override string ToString()
        {
            if (Id == null)
            {
                // A deployment without an id prints only its target.
                return $"<empty deployment> | {TargetEnvironment.Target}";
            }

            return $"{Brand} | {Model} | {Version} | {TargetEnvironment}";
        }
    }

    /// <summary>
    /// Filters deployments by target system into new lists.
    /// </summary>
    public static class DeploymentExtensions
    {
        /// <summary>
        /// Gets the windows deployments (targetenviroment is windows)
        /// </summary>
        public static List<Deployment> WindowsDeployments(this IEnumerable<Deployment> deployments)
        {
            return deployments.Where(d => d.TargetEnvironment.Target == TargetSystem.Windows).ToList();
        }

        /// <summary>
        /// Gets the linux / mac deployments (targetenviroment is Cups)
        /// </summary>
        public static List<Deployment> CupsDeployments(this IEnumerable<Deployment> deployments)
        {
            return deployments.Where(d => d.TargetEnvironment.Target == TargetSystem.Cups).ToList();
        }
    }
}
