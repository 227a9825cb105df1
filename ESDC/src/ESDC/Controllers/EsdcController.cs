/*
 * Serves the device's HTTP API under api/v3: environment parameters, status, an attention ping,
 * invoice signing, and reading back a stored invoice either by request id or without one. Each
 * action logs a separator line, calls a static service (ConfigurationService, StatusService,
 * InvoiceSigner, StoreInvoices), logs the result as indented JSON and returns it. Every action
 * except attention has the same catch block. After a 2 ms delay it reads the process state from
 * StateManager, creates a Message for some states, and returns 200 with a numeric code for card
 * and PIN requests. Otherwise it returns 500 with the exception text.
 */
using ESDC.models;
using ESDC.TaxCoreApi;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using TELVANOR.models;


namespace ESDC.Controllers;

/// <summary>
/// [ApiController] makes ASP.NET Core answer 400 on its own when the JSON body of the POST cannot
/// be bound, before SignInvoiceAsync runs.
/// </summary>
[ApiController]
[Route("api/v3")]
[Produces("application/json")]
public class EsdcController : Controller
{
    #region GetEnvironmentParameters

    /// <summary>
    /// GetET
    /// </summary>
    [HttpGet("environment-parameters")]
    public async Task<ActionResult<TaxCoreApi.models.ConfigurationDTO>> GetEnvironmentParametersAsync()
    {
        try
        {
            Log.Information("-----------------------------Environment parameters-----------------------------");
            // Delegates entirely to the static ConfigurationService, and any exception it throws
            // goes to the state-based handler below.
            var result = await TaxCoreApi.ConfigurationService.GetEnvironmentParametersAsync();
            Log.Information(JsonSerializer.Serialize(result, new JsonSerializerOptions
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                WriteIndented = true
            }));
            Log.Information("-----------------------------Environment parameters-----------------------------");
            return Ok(result);
        }
        catch (Exception ex)
        {
            await Task.Delay(2);
            // The exception itself is not inspected to choose the response; only the process state
            // held by StateManager decides it.
            var state = StateManager.GetCurrentState();
            Log.Information("+State is: {Value}", state);
            switch (state)
            {
                // A card-request state answers HTTP 200 with the bare number 1300 as the body, not
                // an error status, so a caller must check the body to tell this from a real
                // result.
                case State.ProcessState.CardRequest:
                    new Message("BEZBEDONOSNI ELEMENT", "Bezbedonosni element nije prisutan", "Error", 7000);
                    return Ok(1300);
                // A PIN-request state likewise answers HTTP 200, with the body 1500.
                case State.ProcessState.PinRequest:
                    new Message("BEZBEDONOSNI ELEMENT", "Potreban unos PIN-a", "Error", 7000); return Ok(1500);
                // PowerOff only creates a Message and then falls through to the 500 response
                // below.
                case State.ProcessState.PowerOff:
                    new Message("BEZBEDONOSNI ELEMENT", "DALREVO LPFR Ugašen", "Error", 7000);
                    break;
                // PowerOn and Unlocked create no Message at all and also end in the 500 response.
                case State.ProcessState.PowerOn:
                    break;
                case State.ProcessState.Unlocked:
                    break;
                default:

                    // Any state not listed puts the exception text into the Message.
                    new Message("BEZBEDONOSNI ELEMENT", "Nepoznata greška: " + ex.Message, "Error", 7000);
                    break;

            }
            Log.Information("-Environment parameters: " + ex.Message);
            // Reached in every state except the two that return early, and the body is the raw
            // exception message.
            return StatusCode(500, ex.Message);
        }
    }

    #endregion

    [HttpGet("attention")]
    public async Task<IActionResult> GetAttentionAsync()
    {
        // Has no try/catch and no service call, so it always answers 200 with an empty body after
        // logging.
        Log.Information("-----------------------------Attention-----------------------------");
        Log.Information("-----------------------------Attention-----------------------------");

        return Ok();
    }

    #region GetStatus

    /// <summary>
    /// GetStatus
    /// </summary>
    [HttpGet("status")]
    public async Task<ActionResult<StatusModel>> GetStatusAsync()
    {

        try
        {
            Log.Information("-----------------------------Status-----------------------------");
            // ConfigureAwait(false) makes no practical difference under ASP.NET Core, which has no
            // synchronization context, so Response and Log stay usable after the await.
            var result = await StatusService.GetStatusAsync().ConfigureAwait(false);
            Log.Information(JsonSerializer.Serialize(result, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true }));
            Log.Information("-----------------------------Status-----------------------------");
            return Ok(result);
        }
        catch (Exception ex)
        {
            await Task.Delay(2);
            // Same state-to-response mapping as in GetEnvironmentParametersAsync, so a change to
            // one of these handlers has to be repeated in all four.
            var state = StateManager.GetCurrentState();
            Log.Information("+State is: {Value}", state);
            switch (state)
            {
                case State.ProcessState.CardRequest:
                    new Message("BEZBEDONOSNI ELEMENT", "Bezbedonosni element nije prisutan", "Error", 7000);
                    return Ok(1300);
                case State.ProcessState.PinRequest:
                    new Message("BEZBEDONOSNI ELEMENT", "Potreban unos PIN-a", "Error", 7000); return Ok(1500);
                case State.ProcessState.PowerOff:
                    new Message("BEZBEDONOSNI ELEMENT", "DALREVO LPFR Ugašen", "Error", 7000);
                    break;
                case State.ProcessState.PowerOn:
                    break;
                case State.ProcessState.Unlocked:
                    break;
                default:

                    new Message("BEZBEDONOSNI ELEMENT", "Nepoznata greška: " + ex.Message, "Error", 7000);
                    break;

            }
            Log.Information("-Status: " + ex.Message);
            return StatusCode(500, ex.Message);
        }
    }
    #endregion

    /// <summary>
    /// Get:/invoices
    /// </summary>
    /// <returns>
    /// Возвращает чек по request Id.
    /// </returns>
    [HttpGet("invoices/{requestId}")]
    public async Task<ActionResult<InvoiceResult>> GetLastSignedInvoiceAsyncById([FromRoute] string requestId)
    {
        try
        {
            Log.Information("-----------------------------Invoices " + requestId + "-----------------------------");
            System.Diagnostics.Trace.WriteLine("Sa req id");
            // The route id is echoed as a response header before the lookup, so it is already set
            // if the read or the logging then throws.
            Response.Headers.Add("RequestId", requestId);
            // Synchronous read; its result is checked for null below.
            var invoiceResult = StoreInvoices.ReadFromDB(requestId);
            Log.Information(JsonSerializer.Serialize(invoiceResult, new JsonSerializerOptions
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                WriteIndented = true,

            }));
            Log.Information("-----------------------------Invoices " + requestId + "-----------------------------");
            if (invoiceResult == null)
            {
                // With no invoice found, the action returns null instead of an ActionResult
                // object.
                return null;
            }
            else
            {
                // Wrapping the value directly gives the same 200 JSON response as
                // Ok(invoiceResult).
                return new ActionResult<InvoiceResult>(invoiceResult);
            }

        }
        catch (Exception ex)
        {
            await Task.Delay(2);
            var state = StateManager.GetCurrentState();
            Log.Information("+State is: {Value}", state);
            switch (state)
            {
                case State.ProcessState.CardRequest:
                    new Message("BEZBEDONOSNI ELEMENT", "Bezbedonosni element nije prisutan", "Error", 7000);
                    return Ok(1300);
                case State.ProcessState.PinRequest:
                    new Message("BEZBEDONOSNI ELEMENT", "Potreban unos PIN-a", "Error", 7000); return Ok(1500);
                case State.ProcessState.PowerOff:
                    new Message("BEZBEDONOSNI ELEMENT", "DALREVO LPFR Ugašen", "Error", 7000);
                    break;
                case State.ProcessState.PowerOn:
                    break;
                case State.ProcessState.Unlocked:
                    break;
                default:

                    new Message("BEZBEDONOSNI ELEMENT", "Nepoznata greška: " + ex.Message, "Error", 7000);
                    break;

            }
            Log.Information("-Invoices: " + ex.Message);
            return StatusCode(500, ex.Message);
        }
    }

    /// <summary>
    /// Post:/invoices
    /// </summary>
    /// <returns>
    /// Signs the invoice on the secure element.
    /// </returns>
    [HttpPost("invoices")]
    public async Task<ActionResult<InvoiceResult>> SignInvoiceAsync([FromBody] ESDC.models.Request request)
    {
        try
        {
            Log.Information("-----------------------------Sign invoice-----------------------------");
            // A missing header converts from StringValues to null, so requestId may be null and is
            // passed to the signer as it is.
            string requestId = Request.Headers["RequestId"];
            var invoiceResult = await InvoiceSigner.SignAsync(request, requestId);
            if (invoiceResult == null)
            {
                // A null result is treated as a validation failure, and the errors currently held
                // by the ErrorLog singleton are copied into the 400 body.
                var modelErrors = new TaxCoreApi.models.ModelErrors { message = "Model is not valid", modelState = TaxCoreApi.models.ErrorLog.Instance.Errors.ToList() };
                Log.Information(JsonSerializer.Serialize(modelErrors, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true }));
                Log.Information("-----------------------------Sign invoice-----------------------------");
                return BadRequest(modelErrors);
            }
            // The header is echoed only on success and only when the caller sent one; the 400 path
            // above has already returned.
            if (requestId != null)
            {
                Response.Headers.Add("RequestId", requestId);
            }
            Log.Information("+Signed: " + invoiceResult.invoiceNumber);
            Log.Information("-----------------------------Sign invoice-----------------------------");
            return Ok(invoiceResult);
        }
        catch (Exception ex)
        {
            await Task.Delay(2);
            var state = StateManager.GetCurrentState();
            Log.Information("+State is: {Value}", state);
            switch (state)
            {
                case State.ProcessState.CardRequest:
                    new Message("BEZBEDONOSNI ELEMENT", "Bezbedonosni element nije prisutan", "Error", 7000);
                    return Ok(1300);
                case State.ProcessState.PinRequest:
                    new Message("BEZBEDONOSNI ELEMENT", "Potreban unos PIN-a", "Error", 7000); return Ok(1500);
                case State.ProcessState.PowerOff:
                    new Message("BEZBEDONOSNI ELEMENT", "DALREVO LPFR Ugašen", "Error", 7000);
                    break;
                case State.ProcessState.PowerOn:
                    break;
                case State.ProcessState.Unlocked:
                    break;
                default:

                    new Message("BEZBEDONOSNI ELEMENT", "Nepoznata greška: " + ex.Message, "Error", 7000);
                    break;

            }
            Log.Information("-Sign invoice: " + ex.Message);
            return StatusCode(500, ex.Message);
        }
    }

    /// <summary>
    /// Get:/invoices
    /// </summary>
    /// <returns>
    /// Возвращает последний сформированный чек.
    /// </returns>
    [HttpGet("invoices")]
    public async Task<ActionResult<InvoiceResult>> GetLastSignedInvoiceAsync()
    {
        try
        {
            Log.Information("-----------------------------Invoices-----------------------------");
            System.Diagnostics.Trace.WriteLine("No req id");
            // Here the RequestId header is not a route value but whatever
            // StoreInvoices.ReturnFileName returns, and that value is logged too.
            var fileName = StoreInvoices.ReturnFileName();
            Response.Headers.Add("RequestId", fileName);
            Log.Information(fileName);
            // Uses the same reader as the by-id route, with an empty string in place of a request
            // id.
            var invoiceResult = StoreInvoices.ReadFromDB("");
            Log.Information(JsonSerializer.Serialize(invoiceResult, new JsonSerializerOptions
            { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true }));
            Log.Information("-----------------------------Invoices-----------------------------");
            if (invoiceResult == null)
            {
                return null;
            }
            else
            {
                return new ActionResult<InvoiceResult>(invoiceResult);
            }

        }
        catch (Exception ex)
        {
            await Task.Delay(2);
            var state = StateManager.GetCurrentState();
            Log.Information("+State is: {Value}", state);
            switch (state)
            {
                case State.ProcessState.CardRequest:
                    new Message("BEZBEDONOSNI ELEMENT", "Bezbedonosni element nije prisutan", "Error", 7000);
                    return Ok(1300);
                case State.ProcessState.PinRequest:
                    new Message("BEZBEDONOSNI ELEMENT", "Potreban unos PIN-a", "Error", 7000); return Ok(1500);
                case State.ProcessState.PowerOff:
                    new Message("BEZBEDONOSNI ELEMENT", "DALREVO LPFR Ugašen", "Error", 7000);
                    break;
                case State.ProcessState.PowerOn:
                    break;
                case State.ProcessState.Unlocked:
                    break;
                default:

                    new Message("BEZBEDONOSNI ELEMENT", "Nepoznata greška: " + ex.Message, "Error", 7000);
                    break;

            }
            Log.Information("-Invoices: " + ex.Message);
            return StatusCode(500, ex.Message);
        }
    }
}
