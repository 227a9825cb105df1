/*
 * Starts ESDC as an ASP.NET Core web API on localhost port 8888 and logs to the console and to
 * files under logs that roll over daily. It copies the licence URL and the USB drive from
 * configuration into static fields. It registers controllers, Swagger, the shared StateManager
 * instance and two background services, and creates the database folder. It sets the PowerOff
 * state when the host begins to stop.
 */
using System.Text.Json.Serialization;
using ESDC;
using ESDC.TaxCoreApi;
using Serilog;
using Serilog.Events;
using TELVANOR;

Log.Logger = new LoggerConfiguration()
    .MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
    .WriteTo.Console()
    .WriteTo.File(Path.Combine(AppContext.BaseDirectory, "logs", "esdc-.log"), rollingInterval: RollingInterval.Day)
    .CreateLogger();

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls("http://localhost:8888");
builder.Host.UseSerilog();

LicenseURL.IP = builder.Configuration["LicenseURL"];
Helper.UsbDrive = builder.Configuration["UsbDrive"];

// POS systems send the enums by name ("Normal", "Sale", "Cash") or by number
builder.Services.AddControllers()
    .AddJsonOptions(options => options.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter()));
builder.Services.AddEndpointsApiExplorer();
builder.Services.AddSwaggerGen(options => options.DocumentFilter<FullApiVisibilityFilter>());
builder.Services.AddSingleton(StateManager.Current);
builder.Services.AddHostedService<ExtractCertificateService>();
builder.Services.AddHostedService<CommandCheckerService>();

// This runs before Build and Run, so the folder already exists when the hosted services start and
// the DbContexts open their files in it.
StoreInvoices.createDBFolder();
if (OperatingSystem.IsWindows())
{
    SleepManagement.PreventSleep();
}

var app = builder.Build();
app.Lifetime.ApplicationStopping.Register(() => StateManager.SetState(State.ProcessState.PowerOff));
app.UseSwagger();
app.UseSwaggerUI();
app.MapControllers();
app.Run();

public partial class Program { }
