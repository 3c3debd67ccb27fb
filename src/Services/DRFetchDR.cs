/*
 * Downloads the raw home-page headline data, parses it into headline items with the shared image
 * cache, and after a successful fetch fires two page-view pixel requests. GetDR checks
 * connectivity, builds a query carrying the device platform and idiom, and hands a one-minute
 * cancellation token to GetFromUrlAsync. GetFromUrlAsync retries the GET and is used by all three
 * requests. Parsed results replace the stored list only when non-empty, so a later failure or
 * empty parse returns the previously stored headlines.
 */
using System.Text;
using System.Web;
using DalviLin.Helpers;
using DalviLin.Models;
using Microsoft.Extensions.DependencyInjection;

namespace DalviLin.Services;

public class DRFetchDR
{
	private readonly HttpClient _httpClient;
	/// <summary>
	/// Holds the last non-empty parse result; GetDR returns it when a later fetch gives a
	/// non-success status, throws a non-cancellation error or parses to nothing, so callers can
	/// receive older headlines rather than an empty list.
	/// </summary>
	private List<IHeadlinesHome> _headlinesHome = new();
	private IConnectivity _connectivity;

	public DRFetchDR(HttpClient httpClient, IConnectivity connectivity)
	{
		_httpClient = httpClient;
		_connectivity = connectivity;
	}

	public async Task<List<IHeadlinesHome>> GetDR()
	{
		// When offline the user is alerted and null is returned, not the stored list.
		if (!_connectivity.IsConnected)
		{
			await Application.Current.MainPage.DisplayAlert("No connectivity!", "Please check internet and try again.", "OK");
			return null;
		}

		string drRaw = string.Empty;

		// Both query values are URL-encoded enum names, e.g. "Android" for the platform and
		// "Phone" for the idiom on an Android phone.
		Uri urlDRGet = new Uri($"{DRVariables.url_dr_home}?drapp=1&iOS={HttpUtility.UrlEncode(DeviceInfo.Platform.ToString())}&di={HttpUtility.UrlEncode(DeviceInfo.Idiom.ToString())}");

		// The request is cancelled after one minute, and the timeout branch below then shows its
		// alert.
		CancellationTokenSource cts = new CancellationTokenSource();
		TimeSpan timeOut = TimeSpan.FromMinutes(1);
		cts.CancelAfter(timeOut);
		try
		{
			// Any non-success status, including the synthetic 500 from GetFromUrlAsync, skips
			// parsing and falls through to return the stored list.
			HttpResponseMessage response = await GetFromUrlAsync(urlDRGet.ToString(), cts.Token);
			if (response.IsSuccessStatusCode)
			{
				drRaw = await response.Content.ReadAsStringAsync();

				// The factory comes from the global service provider; the first call loads the
				// cache from file and later calls reuse that instance.
				DRImageCache imageCache = await Startup.ServiceProvider.GetService<DRImageCacheFactory>().CreateAsync();

				DRParseRaw drParseRaw = new DRParseRaw();
				List<IHeadlinesHome> hList = await drParseRaw.Parse(drRaw, imageCache);
				if (hList != null && hList.Count > 0)
				{
					_headlinesHome.Clear();
					_headlinesHome = hList;
				}
				// Both page-view requests run unawaited, so GetDR returns without waiting for them
				// and their exceptions never reach it.
				Task.Run(async () =>
				{
					await EProofPageView();
				});
				Task.Run(async () => {
					await Granite3PageView();
				});
			}

		}
		catch (TaskCanceledException)
		{
			Console.WriteLine("<<< GetDR : TaskCanceledExceptions >>>");
			// The token is cancelled only by the one-minute timer, so this branch marks that
			// timeout; a cancellation from elsewhere returns null without an alert.
			if (cts.Token.IsCancellationRequested)
			{
				await Application.Current.MainPage.DisplayAlert("Get Timeout", "Please check internet and try again.", "OK");
				return null;
			}
			else
				return null;
		}
		catch (Exception e)
		{
			// Other errors are logged and the method falls through to return the stored list.
			Console.WriteLine("<<< GetDR : first try : " + e.Message + " >>>");
		}

		return _headlinesHome;
	}

	public async Task<HttpResponseMessage> GetFromUrlAsync(string url, CancellationToken cancellationToken = default)
	{
		// Up to three attempts with a one-second pause; the filter lets the third failure, or a
		// cancellation, propagate to the caller.
		for (int i = 1; i <= 3; i++)
		{
			try
			{
				// GetAsync returns normally for any HTTP status, so only thrown errors, such as an
				// unreachable host, are retried.
				return await _httpClient.GetAsync(url, cancellationToken);
			}
			catch (Exception e) when (i < 3 && !cancellationToken.IsCancellationRequested)
			{
				Console.WriteLine($"<<<  GetFromUrlAsync : Second try : {e.Message}, {i} >>>");
				// After a failed attempt the loop waits a second, then awaits the alert, so the
				// next attempt starts only once the user dismisses it.
				await Task.Delay(1000);
				await Application.Current.MainPage.DisplayAlert("Host not found.", "Please check internet and try again.", "OK");
			}
		}

		// we didn't get a response within the retry limit
		return new HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError);
	}

	public async Task EProofPageView()
	{
		Uri eproofUri = EProofPageViewUri();
		await GetFromUrlAsync(eproofUri.ToString());
	}

	/// <summary>
	/// The visitor id is generated once and stored in Preferences so every later call reuses it,
	/// while "sc" gets a fresh GUID each call, making every URL distinct.
	/// </summary>
	public static Uri EProofPageViewUri()
	{
		string EProofID = "unknown";
		if (Preferences.ContainsKey("eproofid"))
			EProofID = Preferences.Get("eproofid", string.Empty);
		else
		{
			EProofID = Guid.NewGuid().ToString();
			Preferences.Set("eproofid", EProofID);
		}

		StringBuilder imageUrl = new StringBuilder();

		imageUrl.Append(DRVariables.OnSite("https://cdn.eproof.com/1x1_gs.gif?s=1"));
		imageUrl.Append($"&ui={EProofID}");
		imageUrl.Append("&fp=");
		imageUrl.Append($"&rfr={HttpUtility.UrlEncode(DeviceInfo.Platform.ToString())}");
		imageUrl.Append("&host=app.newsdesk.example");
		imageUrl.Append($"&sc={Guid.NewGuid()}");

		return new Uri(imageUrl.ToString());
	}

	public async Task Granite3PageView()
	{
		// The response is discarded; only the request itself matters.
		await GetFromUrlAsync(DRVariables.OnSite("https://www.newsdesk.example/204.png"));
	}
}
