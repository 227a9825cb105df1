using System.Text.Json;
using ESDC.models;
using ESDC.TaxCoreApi;

namespace ESDC
{
    public static class PinVerify
    {
        // body: the PIN as a JSON string; answers the TaxCore code (0100 OK, 2100 wrong PIN, 2110 no tries left)
        public static async Task<string> VerifyPinAsync(JsonElement pin)
        {
            // A JSON number is taken by its raw text, so 1234 and "1234" verify the same PIN.
            string enteredPin = pin.ValueKind == JsonValueKind.String ? pin.GetString() : pin.GetRawText();
            APDUCommands.SelectApplet();
            if (APDUCommands.VerifyPin(enteredPin))
            {
                // Kept only once the card accepts it. InvoiceSigner sends it again before each
                // signing.
                PinManager.Instance.StoredPin = enteredPin;
                StatusService.PinVerified();
                StateManager.SetState(State.ProcessState.Unlocked);
                return "0100";
            }
            // a wrong PIN leaves the card locked: the PIN is asked for again
            StatusService.WrongPinEntered();
            // Byte 0 of the answer is read as the number of tries left.
            return APDUCommands.GetPinTriesLeft()[0] == 0 ? "2110" : "2100";
        }
    }
}
