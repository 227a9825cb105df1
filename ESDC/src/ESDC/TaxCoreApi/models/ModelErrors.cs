/*
 * An error response: a message plus per-property validation errors.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ComponentModel.DataAnnotations;

namespace ESDC.TaxCoreApi.models
{
    public class ModelErrors
    {
        public string message { get; set; }
        public List<Error> modelState { get; set; }

    }
}
