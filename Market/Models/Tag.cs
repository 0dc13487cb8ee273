namespace Mivivia.Market.Market.Models
{
    /// <summary>
    /// A tag name carried by one product.
    /// </summary>
    public class Tag
    {
        public long Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public long ProductId { get; set; }
    }
}
