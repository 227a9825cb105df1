using Newtonsoft.Json;

namespace ESDC.models;

/// <summary>
/// A single tax label with its rate, held as a double.
/// </summary>
public class TaxRatesModel
{
    [JsonProperty("label")]
    public string Label { get; set; }

    [JsonProperty("rate")]
    public double Rate { get; set; }
}
