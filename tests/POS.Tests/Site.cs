using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;

// The reports sum a whole day or month of the shared database: tests run one at a time, so a
// report read before and after a test's own sale differs by that sale alone.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace POS.Tests;

/// <summary>
/// A browser on the running site (run.sh sets POS_URL): cookies kept, redirects followed.
/// </summary>
public class Site
{
    public static readonly string Url = Environment.GetEnvironmentVariable("POS_URL") ?? "http://127.0.0.1:58080";
    private readonly HttpClient client;
    private string token;
    public string Uid { get; private set; }

    public Site()
    {
        client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
        {
            BaseAddress = new Uri(Url),
            Timeout = TimeSpan.FromMinutes(5)   // a report's first request compiles its query
        };
    }

    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..10];

    /// <summary>A new user, registered and signed in through the site's own forms.</summary>
    public static async Task<Site> SignedIn()
    {
        var site = new Site();
        var name = Unique("u");
        await site.Post("Administrator/RegisterAccount", ("uname", name), ("upass", "pw"), ("name", "Tester"), ("contact", "0917"));
        var landed = await site.Post("Administrator/SignIn", ("uname", name), ("upass", "pw"));
        Assert.Equal("/Transaction/Order", landed.RequestMessage.RequestUri.AbsolutePath);
        return site;
    }

    public Task<HttpResponseMessage> Get(string path) => client.GetAsync(path);

    /// <summary>The anti-forgery token that the site's forms carry (its cookie is kept), read once from the Register page.</summary>
    public async Task<string> Token() => token ??= Regex.Match(await client.GetStringAsync("Administrator/Register"),
        "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

    /// <summary>Posts the fields as the site's forms do, with their token.</summary>
    public async Task<HttpResponseMessage> Post(string path, params (string Name, string Value)[] fields) =>
        await client.PostAsync(path, Form(fields.Prepend(("__RequestVerificationToken", await Token())).ToArray()));

    /// <summary>Posts the content as it is, as a page of another site can make the browser do.</summary>
    public Task<HttpResponseMessage> Post(string path, HttpContent content) => client.PostAsync(path, content);

    public static FormUrlEncodedContent Form(params (string Name, string Value)[] fields) =>
        new(fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value)));

    public Task<HttpResponseMessage> Send(HttpRequestMessage request) => client.SendAsync(request);

    public async Task<string> Text(string path) => await Ok(await Get(path));

    public async Task<string> Text(string path, params (string Name, string Value)[] fields) => await Ok(await Post(path, fields));

    public async Task<JsonElement> Json(string path) => JsonDocument.Parse(await Text(path)).RootElement;

    public async Task<JsonElement> Json(string path, params (string Name, string Value)[] fields) =>
        JsonDocument.Parse(await Text(path, fields)).RootElement;

    private static async Task<string> Ok(HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{response.RequestMessage.RequestUri} answered {(int)response.StatusCode}: {body[..Math.Min(body.Length, 2000)]}");
        return body;
    }

    public static string Path(HttpResponseMessage response) => response.RequestMessage.RequestUri.AbsolutePath;

    /// <summary>The page shown is the sign-in page (its form posts to SignIn).</summary>
    public static async Task<bool> OnLogin(Task<HttpResponseMessage> request) =>
        (await (await request).Content.ReadAsStringAsync()).Contains("action=\"/Administrator/SignIn\"");
}
