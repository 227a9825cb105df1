using Microsoft.AspNetCore.Mvc.Testing;

namespace ESDC.Tests;

// The real Program, hosted once for the whole run: its State lives as long as the process, as in the service.
public sealed class EsdcFixture : IDisposable
{
    private readonly WebApplicationFactory<Program> factory = new();

    public HttpClient Client { get; }

    public EsdcFixture()
    {
        Client = factory.CreateClient();
    }

    public void Dispose() => factory.Dispose();
}

[CollectionDefinition("ESDC")]
public class EsdcCollection : ICollectionFixture<EsdcFixture>
{
}
