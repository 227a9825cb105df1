using Newtonsoft.Json;
using System.Collections.Generic;

namespace ESDC.models;

/// <summary>
/// One tax category with its type, name, order position and list of label and rate pairs, mapped to
/// lowercase camel JSON names through Newtonsoft.
/// </summary>
public class TaxCategoriesModel
{
    [JsonProperty("categoryType")]
    public int CategoryType { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("orderId")]
    public int OrderId { get; set; }

    [JsonProperty("taxRates")]
    public List<TaxRatesModel> TaxRates { get; set; }
}
