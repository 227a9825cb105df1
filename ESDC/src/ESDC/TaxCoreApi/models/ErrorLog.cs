/*
 * Collects Error entries in memory for the whole process through one lazily created instance, and
 * skips exact duplicates. LogError writes an entry to Serilog without adding it to the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ESDC.TaxCoreApi.models
{
    public class ErrorLog
    {
        private static ErrorLog _instance;
        private List<Error> _errors;

        public static ErrorLog Instance
        {
            get
            {
                // The instance is created on first access and reused after that.
                if (_instance == null)
                {
                    _instance = new ErrorLog();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Exposes the live list, so entries added through it skip the duplicate check in AddError.
        /// </summary>
        public List<Error> Errors => _errors;

        private ErrorLog()
        {
            _errors = new List<Error>();
        }

        public void AddError(Error error)
        {
            // A duplicate has the same property and the same messages in the same order. For
            // example, ("Name", ["a","b"]) then ("Name", ["b","a"]) keeps both.
            if (!_errors.Any(e => e.property == error.property && e.errors.SequenceEqual(error.errors)))
            {
                _errors.Add(error);
            }
        }

        public void LogError(Error error)
        {
            Serilog.Log.Information($"-Error logged at {DateTime.Now}");
            Serilog.Log.Information($"-Property: {error.property}");
            Serilog.Log.Information("-Errors:");
            foreach (var err in error.errors)
            {
                Serilog.Log.Information($"  - {err}");
            }
            Serilog.Log.Information("\n");
        }

        public List<string> GetErrorMessages()
        {
            // Flattens all messages of all entries into one list and drops the property names.
            return _errors.SelectMany(e => e.errors).ToList();
        }

        public void ClearErrors()
        {
            _errors?.Clear();
        }
    }
}
