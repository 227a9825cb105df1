/*
 * Exposes POST api/v3/pin, which passes the raw JSON body to PinVerify.VerifyPinAsync and returns
 * its result with status 200. When verification throws, the process state held by StateManager
 * decides the reply. The card request and PIN request states answer 200 with a numeric code. Every
 * other state answers 500 with the exception text.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;

namespace ESDC.Controllers
{
    [ApiController]
    [Route("api/v3")]
    [Produces("application/json")]
    public class PinController(State state) : Controller
    {
        readonly State? _state = state;

        [HttpPost("pin")]
        public async Task<ActionResult<String>> VerifyPinAsync([FromBody] JsonElement pin)
        {
            try
            {
                Serilog.Log.Information("-----------------------------Pin-----------------------------");
                var result = await PinVerify.VerifyPinAsync(pin).ConfigureAwait(false);
                Serilog.Log.Information("-----------------------------Pin-----------------------------");
                return Ok(result);

            }
            catch (Exception ex)
            {
                await Task.Delay(2);
                // The state is read only after the failure, so the reply follows whatever
                // StateManager holds now, not what caused the exception.
                State.ProcessState state = StateManager.GetCurrentState();
                Serilog.Log.Information("+State is: {Value}", state);

                switch (state)
                {
                    // Card and PIN request states return 200 with 1300 or 1500 in the body, so
                    // callers must inspect the value, not just the status.
                    case State.ProcessState.CardRequest:
                        new Message("BEZBEDONOSNI ELEMENT", "Bezbedonosni element nije prisutan", "Error", 7000);
                        return Ok(1300);
                    case State.ProcessState.PinRequest:
                        new Message("BEZBEDONOSNI ELEMENT", "Potreban unos PIN-a", "Error", 7000);
                        return Ok(1500);

                    // PowerOn, Unlocked and these cases all fall through to the 500 reply; only
                    // PowerOff and unknown states build a Message first.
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

                Serilog.Log.Information("-Pin: " + ex.Message);
                return StatusCode(500, ex.Message);
            }
        }
    }
}
