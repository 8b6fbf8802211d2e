namespace Talmevio.DataAccess.Abstractions
{
    /// <summary>
    /// Base of the stored documents, each known by its Id and kept under its tenant.
    /// </summary>
    public abstract class DocumentBase : CosmosDataEntity
    {
        public string Id { get; set; }

        public string TenantId { get; set; }
    }
}
