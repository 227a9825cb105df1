using Newtonsoft.Json;
using System.Collections.Generic;

namespace ESDC.models;

/// <summary>
/// Device status returned by the status route via StatusService. Each property carries a Newtonsoft
/// JsonProperty name equal to its own name. Those attributes apply only to Newtonsoft
/// serialization. The controller's log dump uses System.Text.Json, which ignores them and writes
/// the property names as they are.
/// </summary>
public class StatusModel
{
    [JsonProperty("allTaxRates")]
    public List<CurrentTaxRatesModel> allTaxRates { get; set; }

    [JsonProperty("auditRequired")]
    public bool auditRequired { get; set; }

    /// <summary>
    /// A single entry of the same type that allTaxRates holds as a list.
    /// </summary>
    [JsonProperty("currentTaxRates")]
    public CurrentTaxRatesModel currentTaxRates { get; set; }

    [JsonProperty("deviceSerialNumber")]
    public string deviceSerialNumber { get; set; }

    [JsonProperty("gsc")]
    public List<string> gsc { get; set; }

    [JsonProperty("hardwareVersion")]
    public string hardwareVersion { get; set; }

    [JsonProperty("isPinRequired")]
    public bool isPinRequired { get; set; }

    [JsonProperty("lastInvoiceNumber")]
    public string lastInvoiceNumber { get; set; }

    [JsonProperty("make")]
    public string make { get; set; }

    [JsonProperty("model")]
    public string model { get; set; }

    [JsonProperty("mssc")]
    public List<string> mssc { get; set; }

    [JsonProperty("protocolVersion")]
    public string protocolVersion { get; set; }

    /// <summary>
    /// The device date and time stays a string here and is never parsed into a DateTime.
    /// </summary>
    [JsonProperty("sdcDateTime")]
    public string sdcDateTime { get; set; }

    [JsonProperty("secureElementVersion")]
    public string secureElementVersion { get; set; }

    [JsonProperty("softwareVersion")]
    public string softwareVersion { get; set; }

    [JsonProperty("supportedLanguages")]
    public List<string> supportedLanguages { get; set; }

    [JsonProperty("taxCoreApi")]
    public string taxCoreApi { get; set; }

    [JsonProperty("uid")]
    public string uid { get; set; }
}
