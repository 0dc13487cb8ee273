namespace Mivivia.Market.Market.Services.DTO
{
    /// <summary>
    /// List filters: a part of the name, and tags that a product must all carry.
    /// </summary>
    public class ProductListFilterDTO
    {
        public string? Name { get; set; }

        public List<string>? Tags { get; set; }
    }
}
