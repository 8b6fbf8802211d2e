/*
 * Holds one audit record: the tenant, the event type, the kind and id of the logged item, the
 * acting user, and JSON snapshots of the item before and after the event.
 */
using Talmevio.Abstractions;
using Talmevio.DataAccess.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.Json.Serialization;

namespace Talmevio.Contracts
{
    public class AuditLog : CosmosDataEntity
    {
        /// <summary>
        /// Both attributes map the id to auditLogId, so Newtonsoft.Json and System.Text.Json read
        /// and write the same name.
        /// </summary>
        [JsonProperty("auditLogId")]
        [System.Text.Json.Serialization.JsonPropertyName("auditLogId")]
        public string AuditLogId { get; set; }

        public string TenantId { get; set; }
        public LogEventType EventType { get; set; }
        public DocumentType LogItemType { get; set; }
        public string LoggedItemId { get; set; }
        public JObject BeforeSnapshot { get; set; }     // The full JSON before
        public JObject AfterSnapshot { get; set; }      // The full JSON after
        public string UserId { get; set; }        // Key from Identity Provider
        public string UserName { get; set; }      // Display Name
        public string UserEmail { get; set; }     // Optional: for easier filtering later
        public string UserIpAddress { get; set; }

        public AuditLog()
        {
        }
    }
}
