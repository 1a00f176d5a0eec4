namespace Telneria.Models.Api.Sales
{
    /// <summary>A product as the sales widgets draw it: its colours, logo and name.</summary>
    public class Product
    {
        public Product(string chartColor, string secondColor, string name)
        {
            this.chartColor = chartColor;
            this.secondColor = secondColor;
            this.name = name;
        }

        public string productGuid { get; set; }
        public string chartColor { get; set; }
        public string secondColor { get; set; }
        public string name { get; set; }
        public string logo { get; set; }
    }
}
