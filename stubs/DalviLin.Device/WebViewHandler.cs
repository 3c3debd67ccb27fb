// Stand-in for the phone or tablet: its web view. A browser engine is not rebuilt: the web view
// fetches each page it is sent to (so the request reaches the site), keeps its history for back,
// and prints what it shows.
using Microsoft.Maui.Handlers;

namespace DalviLin.Device;

sealed class WebViewHandler(TextWriter output) : ViewHandler<IWebView, object>(
	new PropertyMapper<IWebView, WebViewHandler> { [nameof(IWebView.Source)] = (handler, view) => view.Source?.Load(handler) },
	new CommandMapper<IWebView, WebViewHandler>
	{
		[nameof(IWebView.GoBack)] = (handler, _, _) => handler.GoBack(),
		[nameof(IWebView.Reload)] = (handler, _, _) => handler.Show("RELOAD", handler.history[^1]),
	}), IWebViewDelegate
{
	static readonly HttpClient http = new();
	readonly List<string> history = new();

	protected override object CreatePlatformView() => new();

	public void LoadUrl(string? url)
	{
		history.Add(url ?? "");
		Show("LOAD", url ?? "");
	}

	public void LoadHtml(string? html, string? baseUrl) => output.WriteLine($"WEB HTML {baseUrl}");

	void GoBack()
	{
		history.RemoveAt(history.Count - 1);
		Show("BACK", history[^1]);
	}

	void Show(string what, string url)
	{
		VirtualView.CanGoBack = history.Count > 1;
		output.WriteLine($"WEB {what} {url}");
		http.GetAsync(url).ContinueWith(response =>
			output.WriteLine($"WEB {url} {(response.IsCompletedSuccessfully ? (int)response.Result.StatusCode : response.Exception!.GetBaseException().Message)}"));
	}
}
