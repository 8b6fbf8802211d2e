// Stand-in for the print service's cloud: its data (tenants, users, access groups, printers,
// devices and print jobs), loaded from the seed file and kept in memory while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Talmevio.Abstractions;
using Talmevio.Contracts;

namespace Cloud.Data
{
    /// <summary>
    /// The cloud's data. Everything is read and changed under a lock on Gate; answers are made from
    /// snapshots so later changes do not show through.
    /// </summary>
    public sealed class CloudStore
    {
        /// <summary>
        /// How long a job can be released after it was made.
        /// </summary>
        public static readonly TimeSpan JobLifetime = TimeSpan.FromDays(1);

        /// <summary>
        /// The file named by the Cloud:SeedFile setting (seed.json beside the assembly). Access
        /// groups on printers and devices are given by id and get their names from the seed's
        /// list; a job's printer is given by id and becomes that printer, its user by e-mail; jobs
        /// are made one minute apart up to now and can be released for a day. Enums may be
        /// given by name.
        /// </summary>
        public CloudStore(IConfiguration configuration, IHostEnvironment environment)
        {
            var path = Path.Combine(environment.ContentRootPath, configuration["Cloud:SeedFile"] ?? "seed.json");
            var options = new JsonSerializerOptions(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
            var seed = JsonSerializer.Deserialize<SeedFile>(File.ReadAllText(path), options);

            Tenants = seed.Tenants;
            Users = seed.Users;
            Printers = seed.Printers;
            Devices = seed.Devices;
            Jobs = seed.PrintJobs;

            var groups = seed.AccessGroups.ToDictionary(group => group.Id);
            foreach (var group in Printers.SelectMany(printer => printer.AccessGroups).Concat(Devices.SelectMany(device => device.AccessGroups)))
                group.DisplayName = groups[group.Id].DisplayName;

            var now = DateTime.UtcNow;
            for (var index = 0; index < Jobs.Count; index++)
            {
                var job = Jobs[index];
                job.Printer = Printers.Single(printer => printer.Id == job.Printer.Id);
                job.UserDisplayName = Users.Single(user => user.Mail == job.UserEmail).DisplayName;
                job.CreationTime = now.AddMinutes(index - Jobs.Count);
                job.ExpirationTime = job.CreationTime + JobLifetime;
            }
        }

        public object Gate { get; } = new object();

        public List<Tenant> Tenants { get; }

        public List<CloudUser> Users { get; }

        public List<Printer> Printers { get; }

        public List<Device> Devices { get; }

        public List<PrintJobData> Jobs { get; }

        public CloudUser FindUser(string upn) => Users.FirstOrDefault(user => string.Equals(user.Upn, upn, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// True when one of the groups is one of the user's in that tenant (by id).
        /// </summary>
        public static bool MayUse(CloudUser user, string tenantId, IEnumerable<AccessGroup> groups)
        {
            var own = user.Tenants.FirstOrDefault(tenant => tenant.TenantId == tenantId)?.AccessGroups ?? new List<string>();
            return groups.Any(group => own.Contains(group.Id));
        }

        /// <summary>
        /// A deep copy through JSON, for answering outside the lock.
        /// </summary>
        public static T Snapshot<T>(T item) => JsonSerializer.Deserialize<T>(JsonSerializer.SerializeToUtf8Bytes(item));
    }

    public sealed class SeedFile
    {
        public List<Tenant> Tenants { get; set; } = new List<Tenant>();

        public List<AccessGroup> AccessGroups { get; set; } = new List<AccessGroup>();

        public List<CloudUser> Users { get; set; } = new List<CloudUser>();

        public List<Printer> Printers { get; set; } = new List<Printer>();

        public List<Device> Devices { get; set; } = new List<Device>();

        public List<PrintJobData> PrintJobs { get; set; } = new List<PrintJobData>();
    }

    public sealed class Tenant
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// A directory user: signs in by Upn, owns the jobs sent with Mail, and belongs to tenants with
    /// access groups in each.
    /// </summary>
    public sealed class CloudUser
    {
        public string Upn { get; set; }

        public string DisplayName { get; set; }

        public string Mail { get; set; }

        public bool HasPhoto { get; set; }

        public List<UserTenant> Tenants { get; set; } = new List<UserTenant>();
    }

    public sealed class UserTenant
    {
        public string TenantId { get; set; }

        /// <summary>
        /// Ids of the user's access groups in this tenant.
        /// </summary>
        public List<string> AccessGroups { get; set; } = new List<string>();
    }
}
