namespace Mivivia.Market.Market.Models
{
    /// <summary>
    /// A catalogue product; UserId is its owner, and IsDeleted marks a soft delete.
    /// </summary>
    public class Product
    {
        public long Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public int Amount { get; set; }

        public double Price { get; set; }

        public long UserId { get; set; }

        public bool IsDeleted { get; set; }
    }
}
