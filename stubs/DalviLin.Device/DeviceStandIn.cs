// Stand-in for the phone or tablet: starts DalviLin as the platform does (CreateMauiApp, the App
// from its services, the window from IApplication.CreateWindow, then the window's Created and
// Activated) and carries out the user's commands. Everything else runs through the app's classes.
using System.Globalization;
using DalviLin.Helpers;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace DalviLin.Device;

public sealed record DeviceOptions(string DataFolder, DeviceIdiom Idiom, DevicePlatform Platform, bool Offline = false);

public sealed class DeviceStandIn : IDisposable
{
	// The service key under which MAUI's window looks up a delegate that shows alerts.
	const string DisplayAlertServiceKey = "Microsoft.Maui.Controls.DisplayAlert";

	readonly TextWriter screenOutput;
	readonly UiThread ui;
	readonly Screen screen;
	readonly StandInConnectivity connectivity;
	MauiContext context = null!;

	public Application App { get; private set; } = null!;
	public Window Window { get; private set; } = null!;

	DeviceStandIn(DeviceOptions options, TextWriter output)
	{
		screenOutput = TextWriter.Synchronized(output);
		ui = new UiThread(e => screenOutput.WriteLine($"CRASH {e}"));
		screen = new Screen(screenOutput);
		connectivity = new StandInConnectivity(!options.Offline, ui);

		Directory.CreateDirectory(options.DataFolder);
		Essentials.Install(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(options.DataFolder, "preferences.json")));
		Essentials.Install(typeof(FileSystem), "SetCurrent", new DeviceFileSystem(options.DataFolder));
		Essentials.Install(typeof(DeviceInfo), "SetCurrent", new StandInDeviceInfo(options.Idiom, options.Platform));
		Essentials.Install(typeof(AppInfo), "SetCurrent", new StandInAppInfo());
		Essentials.Install(typeof(Connectivity), "SetCurrent", connectivity);
		var browser = new StandInBrowser(screenOutput);
		Essentials.Install(typeof(Browser), "SetDefault", browser);
		Essentials.Install(typeof(Launcher), "SetDefault", browser);
		Essentials.Install(typeof(MainThread), "SetCustomImplementation", () => ui.IsUiThread, (Action<Action>)(action => ui.Dispatch(action)));
		DispatcherProvider.SetCurrent(ui);

		// The platform's push registration gives the app a device token at its first start.
		if (!Preferences.ContainsKey(DRVariables.preference_deviceToken))
			Preferences.Set(DRVariables.preference_deviceToken, Convert.ToHexString(Guid.NewGuid().ToByteArray()) + Convert.ToHexString(Guid.NewGuid().ToByteArray()));
	}

	/// <summary>
	/// Turns the device on and launches the app on it, as the platform's start does.
	/// </summary>
	public static DeviceStandIn Start(DeviceOptions options, TextWriter output)
	{
		var device = new DeviceStandIn(options, output);
		device.ui.Run(() =>
		{
			var mauiApp = MauiProgram.CreateMauiApp();
			device.App = (Application)mauiApp.Services.GetRequiredService<IApplication>();

			var services = new ServiceCollection();
			services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>(DisplayAlertServiceKey, (_, _) => device.ShowAlert);
			var context = device.context = new MauiContext(services.BuildServiceProvider());
			device.Window = (Window)((IApplication)device.App).CreateWindow(new ActivationState(context));
			// The window raises DescendantAdded for each element of a subtree added later.
			device.Window.DescendantAdded += (_, e) => device.Attach(e.Element);
			foreach (var element in device.Window.GetVisualTreeDescendants().OfType<Element>())
				device.Attach(element);
			var windowHandler = new WindowHandler();
			windowHandler.SetMauiContext(context);
			device.Window.Handler = windowHandler;
			device.Give(device.Window.Page!, new ViewPart());

			((IWindow)device.Window).Created();
			((IWindow)device.Window).Activated();
			return true;
		});
		return device;
	}

	Task<bool> ShowAlert(Page page, AlertArguments alert)
	{
		screenOutput.WriteLine($"ALERT {alert.Title} | {alert.Message} | {alert.Accept ?? alert.Cancel}");
		return Task.FromResult(alert.Accept != null);
	}

	/// <summary>
	/// Gives a view that needs a platform part its own: a list (which scrolls only with one) or
	/// the web view.
	/// </summary>
	void Attach(Element view)
	{
		if (view is CollectionView list)
		{
			screen.Attach(list);
			Give(list, new ViewPart());
		}
		if (view is WebView web)
			Give(web, new WebViewHandler(screenOutput));
	}

	void Give(VisualElement view, IViewHandler handler)
	{
		if (view.Handler != null)
			return;
		handler.SetMauiContext(context);
		view.Handler = handler;
	}

	Page TopPage
	{
		get
		{
			var page = Window.Page!;
			while (page is NavigationPage navigation)
				page = navigation.CurrentPage;
			return page;
		}
	}

	/// <summary>
	/// Runs one command line: show, tap N, pull, back, sleep, resume, offline, online, wait S.
	/// </summary>
	public void Run(string commandLine)
	{
		var words = commandLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return;
		switch (words[0])
		{
			case "wait":
				Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
				return;
			case "offline":
			case "online":
				connectivity.Switch(words[0] == "online");
				return;
		}
		ui.Run(() =>
		{
			switch (words[0])
			{
				case "show":
					screen.Draw(TopPage);
					break;
				case "tap":
					var touch = screen.Touchable(int.Parse(words[1], CultureInfo.InvariantCulture), TopPage);
					if (touch == null)
						screenOutput.WriteLine($"nothing to tap at {words[1]}");
					touch?.Invoke();
					break;
				case "pull":
					var refresh = TopPage.GetVisualTreeDescendants().OfType<RefreshView>().FirstOrDefault();
					if (refresh != null)
						refresh.IsRefreshing = true;
					break;
				case "back":
					if (TopPage.Navigation.NavigationStack.Count > 1)
						TopPage.Navigation.PopAsync();
					break;
				case "sleep":
					((IWindow)Window).Deactivated();
					((IWindow)Window).Stopped();
					break;
				case "resume":
					((IWindow)Window).Resumed();
					((IWindow)Window).Activated();
					break;
				default:
					screenOutput.WriteLine($"unknown command: {commandLine}");
					break;
			}
			return true;
		});
	}

	/// <summary>
	/// Runs a function on the device's UI thread.
	/// </summary>
	public T OnUi<T>(Func<T> function) => ui.Run(function);

	public void Dispose()
	{
		ui.Run(() =>
		{
			((IWindow)Window).Deactivated();
			((IWindow)Window).Stopped();
			((IWindow)Window).Destroying();
			return true;
		});
		ui.Stop();
	}

	/// <summary>
	/// The window's platform part: only what MAUI needs to show the window's alerts.
	/// </summary>
	sealed class WindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, WindowHandler>())
	{
		protected override object CreatePlatformElement() => new();
	}

	/// <summary>
	/// The platform part of a page, given to each page as it is shown (its alerts wait until it
	/// has one), and of a list. A navigation page's navigation is carried out at once and
	/// reported finished, as the platform does once its transition ends.
	/// </summary>
	sealed class ViewPart() : ViewHandler<IView, object>(
		new PropertyMapper<IView, ViewPart>(),
		new CommandMapper<IView, ViewPart>
		{
			[nameof(IStackNavigation.RequestNavigation)] = (part, view, request) =>
			{
				var stack = ((NavigationRequest)request!).NavigationStack;
				foreach (var page in stack.OfType<Page>().Where(p => p.Handler == null))
				{
					var pagePart = new ViewPart();
					pagePart.SetMauiContext(part.MauiContext!);
					page.Handler = pagePart;
				}
				((IStackNavigation)view).NavigationFinished(stack);
			}
		})
	{
		protected override object CreatePlatformView() => new();
	}
}
