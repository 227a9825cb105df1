/*
 * One group of tax categories with its group id and the time from which it is valid, mapped to
 * camelCase JSON names.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace ESDC.models
{
    public class CurrentTaxRatesModel
    {
        [JsonProperty("groupId")]
        public string GroupId { get; set; }

        [JsonProperty("taxCategories")]
        public List<TaxCategoriesModel> TaxCategories { get; set; }

        [JsonProperty("validFrom")]
        public DateTime ValidFrom { get; set; }
    }
}
