// Starts the example host on a fresh database loaded from the tests' own catalog.json.
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

public sealed class StoreHost : IDisposable
{
    private readonly WebApplicationFactory<Program> _factory;

    public StoreHost(string cookie = null)
    {
        // A new GUID in "N" form gives each host its own database file in the temp folder, so
        // tests never share data.
        var database = Path.Combine(Path.GetTempPath(), $"spc-test-{Guid.NewGuid():N}.db");
        this._factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder
            .UseSetting("database", database)
            .UseSetting("catalog", Path.Combine(AppContext.BaseDirectory, "catalog.json")));
        // Redirects are not followed, so tests see 302 responses and their headers directly.
        this.Client = this._factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        // The cookie goes into the default headers and is sent on every request from this client.
        if (cookie != null)
            this.Client.DefaultRequestHeaders.Add("Cookie", cookie);
    }

    public HttpClient Client { get; }

    public Task<string> Get(string url) => this.Client.GetStringAsync(url);

    /// <summary>
    /// Each field is "name=value", split at the first '=' only, so "q=a=b" posts q as "a=b". A
    /// field without '=' throws.
    /// </summary>
    public Task<HttpResponseMessage> Send(string url, params string[] fields) =>
        this.Client.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => f.Split('=', 2)).Select(f => new KeyValuePair<string, string>(f[0], f[1]))));

    public async Task<string> Post(string url, params string[] fields)
    {
        var response = await this.Send(url, fields);
        // Accepts any 2xx or a 302.
        Assert.True(response.IsSuccessStatusCode || (int)response.StatusCode == 302, $"{url}: {(int)response.StatusCode}");
        return await response.Content.ReadAsStringAsync();
    }

    public void Dispose() => this._factory.Dispose();
}
