using System.Net.NetworkInformation;
using System.Collections.Generic;
using Talmevio.Abstractions;
using Talmevio.DataAccess.Abstractions;
using Newtonsoft.Json;
using System.Linq;
using System.Text.RegularExpressions;
using System;
using System.Text.Json.Serialization;

namespace Talmevio.Contracts
{

    /// <summary>
    /// Data version 3.3 of the device document.
    /// </summary>
    [DataVersion(3, 3)]
    public class Device : DocumentBase, IDataVersion
    {
        public string AdminUrl { get; set; } = "";

        /// <summary>
        /// The current predefined access lists
        /// </summary>
        public List<AccessGroup> AccessGroups { get; set; } = new List<AccessGroup>();

        /// <summary>
        /// The mime types that print-server should print against printer
        /// </summary>
        public List<string> SupportedMimeTypes { get; set; } = new List<string>();

        /// <summary>
        /// The "name" of the device
        /// </summary>
        public string Identity { get; set; }

        /// <summary>
        /// WIndows added this, and so should we
        /// The IEEE 1284 identifier for the device.
        /// </summary>
        public string Ieee1284DeviceId { get; set; }

        /// <summary>
        /// Nickname of the device ("blue printer")
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The modelname of the device (to avoid confusion with the model property)
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string ModelName { get; set; }

        /// <summary>
        /// The bonjour (.local) name of the device
        /// </summary>
        public string BonjourName { get; set; }

        /// <summary>
        /// ClientId of the client that discovered or copied this printer
        /// </summary>
        public string DiscoveredByClientId { get; set; }

        /// <summary>
        /// The ipp url of the device
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The ipp url the device was discovered at
        /// </summary>
        public string DiscoveredUrl { get; set; }

        /// <summary>
        /// e.g. B8-27-EB-DE-CF-66        
        /// </summary>
        public string MacAddress { get; set; }

        /// <summary>
        /// True/False/Null
        /// </summary>
        public bool? Collate { get; set; }

        /// <summary>
        /// True/False/Null
        /// </summary>
        public bool? Color { get; set; }

        /// <summary>
        /// True/False/Null
        /// </summary>
        public bool? Duplex { get; set; }

        /// <summary>
        /// True/False/Null
        /// </summary>
        public bool? LargePaper { get; set; }

        /// <summary>
        /// True/False/Null
        /// </summary>
        public bool? Staple { get; set; }

        /// <summary>
        /// True/False/Null
        /// </summary>
        public bool? CanForceMonochrome { get; set; }

        /// <summary>
        /// The attribute used to force monochrome printing on the device
        /// </summary>
        public string ForceMonochromeAttribute { get; set; }

        /// <summary>
        /// Link to trigger an ipp action -test device
        /// </summary>
        public string Ipp { get; set; }

        /// <summary>
        /// A list of names of ipp versions
        /// </summary>
        public string[] IppVersionsSupported { get; set; }

        /// <summary>
        /// A list of all id:s of all ipp attributes supported by the device
        /// </summary>
        public int[] IppOperationsSupported { get; set; }

        public string Location { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// This device should not be returned to the client side
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// Version of this device as read from storage.
        /// </summary>
        public DataVersion DataVersion { get; set; }

        /// <summary>
        /// The client do not use device.id to identify the printer, but a temporary id that expires. It cannot crash simulcast as easily that way
        /// </summary>
        public TemporaryDeviceId CurrentTemporaryDeviceId { get; set; }
        public TemporaryDeviceId PreviousTemporaryDeviceId { get; set; }

        /// <summary>
        /// Used in v3.0 when talmevio had active oaps.
        /// </summary>
        public string IPAddress { get; set; }

        public string Hostname { get; set; }

        public override string ToString()
        {
            return Name + " | " + Id;
        }

        protected Device GetDevice()
        {
            return this;
        }

        /// <summary>
        /// Accepts either the current or the previous temporary id while it has not expired,
        /// checked against UTC now.
        /// </summary>
        public bool HasValidTemporaryId(string id)
        {
            if (CurrentTemporaryDeviceId?.Id == id)
                return CurrentTemporaryDeviceId.IsValid(DateTime.UtcNow);
            return PreviousTemporaryDeviceId?.Id == id && PreviousTemporaryDeviceId.IsValid(DateTime.UtcNow);
        }

        /// <summary>
        /// The old id stays valid until the given expiration so clients holding it keep working
        /// through the rotation.
        /// </summary>
        public void RotateTemporaryIds(DateTime expiration)
        {
            // With no current id yet, the permanent device id becomes the previous one, so clients
            // using it are still accepted until it expires.
            if(CurrentTemporaryDeviceId != null)
                PreviousTemporaryDeviceId = new TemporaryDeviceId
                {
                    Id = CurrentTemporaryDeviceId.Id,
                    Created = CurrentTemporaryDeviceId.Created,
                    Expiration = expiration,
                };
            else 
                PreviousTemporaryDeviceId = new TemporaryDeviceId
                {
                    Id = Id,
                    Created = DateTime.MinValue,
                    Expiration = expiration,
                };
            
            // A fresh current id never expires until the next rotation.
            CurrentTemporaryDeviceId = new TemporaryDeviceId
            {
                Id = Guid.NewGuid().ToString(),
                Created = DateTime.UtcNow,
                Expiration = DateTime.MaxValue,
            };
        }

        /// <summary>
        /// Keeps only letters in the listed set, digits, spaces and characters in the "\d-_" range,
        /// then trims. A null name throws.
        /// </summary>
        public static string SanitizeName(string name)
        {
            return Regex.Matches(name, @"[a-zA-ZşŞĞğüÜçÇåäöÅÄÖ\d-_\ ]")
                .Cast<Match>()
                .Aggregate("",(s, e) => s + e.Value, s => s).Trim();
        }
    }

    public class TemporaryDeviceId
    {
        public string Id { get; set; }
        public DateTime Expiration { get; set; }
        public DateTime Created { get; set; }

        public bool IsValid(DateTime timeStamp)
        {
            // Expiration is exclusive: an id is invalid at the exact expiration time.
            return Expiration > timeStamp;
        }
    }

    public static class DeviceExtensions
    {
        public const string BonjourNameForDeviceDiscoveredByIPPScan = "Discovered by ipp scan";

        /// <summary>
        /// A device counts as discovered only when it has a Bonjour name other than the marker used
        /// for IPP scan results.
        /// </summary>
        public static bool IsDiscoveredDevice(this Device device)
        {
            return !string.IsNullOrWhiteSpace(device.BonjourName) && device.BonjourName != BonjourNameForDeviceDiscoveredByIPPScan;
        }
    }
}
