namespace Telneria.Models.Api.Sales
{
    /// <summary>A product as the sales widgets draw it: its colours and name.</summary>
    public class Product
    {
        public Product(string firstColor, string secondColor, string name)
        {
            this.firstColor = firstColor;
            this.secondColor = secondColor;
            this.name = name;
        }

        public string productGuid { get; set; }
        public string firstColor { get; set; }
        public string secondColor { get; set; }
        public string name { get; set; }
    }
}
