/*
 * Per-command outcome with id, success flag and time; CommandResultRoot wraps a list of them under
 * "resultsArray".
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
namespace ESDC.TaxCoreApi.models
{
    public class CommandResult
    {
        public Guid commandId { get; set; }
        public bool success { get; set; }
        public DateTimeOffset dateAndTime { get; set; }
    }

    public class CommandResultRoot
    {
        public List<CommandResult> resultsArray { get; set; }
    }
}
