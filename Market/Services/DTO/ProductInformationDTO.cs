namespace Mivivia.Market.Market.Services.DTO
{
    /// <summary>
    /// A product in the catalogue list, with its tag names.
    /// </summary>
    public class ProductInformationDTO
    {
        public long Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public int Amount { get; set; }

        public double Price { get; set; }

        public List<string> Tags { get; set; } = new List<string>();
    }
}
