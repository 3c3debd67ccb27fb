using System.Net;

namespace DalviLin.Tests;

/// <summary>
/// A started phone for the tests of one class: the app's resources, services and main thread.
/// </summary>
public sealed class PhoneFixture : IDisposable
{
    internal Phone Phone { get; } = new();

    /// <summary>
    /// Waits for the app's first load of the front page and its page-view pings.
    /// </summary>
    public PhoneFixture()
    {
        Phone.ShowWhen("Web Version");
        Phone.Run("wait 1");
    }

    public void Dispose() => Phone.Dispose();
}

/// <summary>
/// Answers every request with what the test gives for its path, and counts the requests.
/// </summary>
sealed class FakeServer(Func<string, HttpResponseMessage> answer) : HttpMessageHandler, IHttpClientFactory
{
    public int Requests;

    public static HttpResponseMessage Ok(byte[] body) => new(HttpStatusCode.OK) { Content = new ByteArrayContent(body) };

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Interlocked.Increment(ref Requests);
        return Task.FromResult(answer(request.RequestUri.AbsolutePath));
    }

    public HttpClient CreateClient(string name) => new(this, false);
}
