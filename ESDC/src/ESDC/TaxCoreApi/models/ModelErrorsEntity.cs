/*
 * Raw JSON text stored in ErrorDb.db; Id is the key by convention.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.ComponentModel.DataAnnotations;

namespace ESDC.TaxCoreApi.models
{
    public class ModelErrorsEntity
    {

        public int Id { get; set; }
        public string JsonData { get; set; }
    }
}
