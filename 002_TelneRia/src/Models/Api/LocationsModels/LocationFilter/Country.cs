namespace Telneria.Models.Api.LocationsModels.LocationFilter
{
    /// <summary>A phone prefix of the location form: code "+39", name "Italy", codevalue as listed: "+39 (Italy)".</summary>
    public class Country
    {
        public string code { get; set; }
        public string name { get; set; }
        public string codevalue { get; set; }
    }
}
