/*
 * Polls the TaxCore status endpoint once a minute while the process state is Unlocked, and passes
 * any returned commands to the shared command store. ExecuteAsync checks the state each minute
 * and, once it is Unlocked, enters ProcessCommandsAsync. That loop runs until the state changes or
 * shutdown is requested. Each poll builds a new HttpClient from the static token and sandbox URL
 * helpers, sends a PUT, and parses the reply as a JSON array of Command objects.
 */
using ESDC;
using ESDC.TaxCoreApi;
using ESDC.TaxCoreApi.models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Net.Http.Headers;
using System.Text;

public class CommandCheckerService : BackgroundService
{
    private readonly ILogger<CommandCheckerService> _logger;
    public CommandCheckerService(ILogger<CommandCheckerService> logger)
    {
        _logger = logger;
    }
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            if (StateManager.GetCurrentState() != ESDC.State.ProcessState.Unlocked)
            {
                _logger.LogInformation("-Stanje nije 'Unlocked'. Čeka se..." + StateManager.GetCurrentState());
                // The delay observes the stopping token, so a shutdown during the wait ends
                // ExecuteAsync with a cancellation exception instead of finishing the minute.
                await Task.Delay(TimeSpan.FromMinutes(1), stoppingToken);
            }
            else
            {
                // Returns only after the state leaves Unlocked or cancellation is requested; the
                // outer loop then goes back to waiting.
                await ProcessCommandsAsync(stoppingToken);
            }
        }
    }
    private async Task ProcessCommandsAsync(CancellationToken stoppingToken)
    {
        while (StateManager.GetCurrentState() == ESDC.State.ProcessState.Unlocked && !stoppingToken.IsCancellationRequested)
        {
            try
            {
                if (Helper.IsInternetAvailable())
                {
                    using var clientHandler = new HttpClientHandler();
                    using var httpNotify = new HttpClient(clientHandler);
                    httpNotify.DefaultRequestHeaders.Add("TaxCoreAuthenticationToken", await Token.GetToken());
                    httpNotify.DefaultRequestHeaders.Add("Accept", "application/json");
                    var UrlNotify = await SandboxUrlOperations.getUrl() + "/api/v3/sdc/status";
                    // The request body is the literal JSON value true.
                    var httpContentNotify = new StringContent("true", Encoding.UTF8, "application/json");

                    using var responseNotify = await httpNotify.PutAsync(UrlNotify, httpContentNotify);
                    if (responseNotify.IsSuccessStatusCode)
                    {
                        var responseNotifyString = await responseNotify.Content.ReadAsStringAsync();
                        Log.Information("+Response od notify " + responseNotifyString);
                        // A body that is not a JSON array makes Parse throw; the catch below logs
                        // it and polling resumes after the delay.
                        JArray responseArray = JArray.Parse(responseNotifyString);
                        if (responseArray.Count > 0)
                        {
                            List<Command> commands = responseArray.ToObject<List<Command>>();
                            // Reached only for a non-empty array, so an empty reply leaves
                            // setCommands uncalled.
                            ESDC.TaxCoreApi.Commands.setCommands(commands);
                            foreach (var obj in responseArray)
                            {
                                Log.Information(obj.ToString());
                            }
                        }
                        else
                        {
                            Log.Information("-No command, resending.");
                        }
                    }
                    else
                    {
                        Log.Information($"-Error getting status. Error code: {responseNotify.StatusCode}");
                    }
                }
                else
                {
                    Log.Information("-Currently there is no internet, onlineStatus is not working");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "-An error occurred while processing commands.");
            }
            // The delay sits outside the try, so every pass waits a minute, whether it succeeded
            // or failed. A cancellation here is not caught by the handler above.
            await Task.Delay(TimeSpan.FromMinutes(1), stoppingToken);
        }
        // The loop also exits on cancellation, so this message is logged only when the state
        // itself changed.
        if (StateManager.GetCurrentState() != ESDC.State.ProcessState.Unlocked)
        {
            _logger.LogInformation("-The status is no longer 'Unlocked'. The work is interrupted.");
        }
    }
}
