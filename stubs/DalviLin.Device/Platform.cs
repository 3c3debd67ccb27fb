// Stand-in for the phone or tablet: the platform services behind MAUI's Essentials facades, which
// throw on plain net10.0 until they are given an implementation. Installed through the facades'
// internal setters, as a platform head's own code would provide them.
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace DalviLin.Device;

/// <summary>
/// Preferences kept in a JSON file in the device's data folder, so a later start sees what an
/// earlier one stored.
/// </summary>
sealed class FilePreferences(string file) : IPreferences
{
	readonly object gate = new();
	readonly Dictionary<string, string> values = File.Exists(file)
		? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))!
		: new();

	static string Key(string key, string? sharedName) => sharedName == null ? key : $"{sharedName}/{key}";

	public bool ContainsKey(string key, string? sharedName = null)
	{
		lock (gate)
			return values.ContainsKey(Key(key, sharedName));
	}

	public void Remove(string key, string? sharedName = null)
	{
		lock (gate)
		{
			values.Remove(Key(key, sharedName));
			Save();
		}
	}

	public void Clear(string? sharedName = null)
	{
		lock (gate)
		{
			foreach (var key in values.Keys.Where(k => sharedName == null ? !k.Contains('/') : k.StartsWith(sharedName + "/")).ToList())
				values.Remove(key);
			Save();
		}
	}

	public void Set<T>(string key, T value, string? sharedName = null)
	{
		lock (gate)
		{
			if (value == null)
				values.Remove(Key(key, sharedName));
			else
				values[Key(key, sharedName)] = value is DateTime time
					? time.ToBinary().ToString(CultureInfo.InvariantCulture)
					: Convert.ToString(value, CultureInfo.InvariantCulture)!;
			Save();
		}
	}

	public T Get<T>(string key, T defaultValue, string? sharedName = null)
	{
		lock (gate)
		{
			if (!values.TryGetValue(Key(key, sharedName), out var text))
				return defaultValue;
			object value = typeof(T) == typeof(DateTime)
				? DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture))
				: Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
			return (T)value;
		}
	}

	void Save() => File.WriteAllText(file, JsonSerializer.Serialize(values));
}

sealed class DeviceFileSystem(string dataFolder) : IFileSystem
{
	public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataFolder, "cache")).FullName;
	public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataFolder, "appdata")).FullName;

	public Task<Stream> OpenAppPackageFileAsync(string filename) =>
		Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

	public Task<bool> AppPackageFileExistsAsync(string filename) =>
		Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

sealed class StandInDeviceInfo(DeviceIdiom idiom, DevicePlatform platform) : IDeviceInfo
{
	public string Model => "Device stand-in";
	public string Manufacturer => "DalviLin";
	public string Name => $"{platform} {idiom}";
	public string VersionString => "1.0";
	public Version Version => new(1, 0);
	public DevicePlatform Platform => platform;
	public DeviceIdiom Idiom => idiom;
	public DeviceType DeviceType => DeviceType.Virtual;
}

sealed class StandInAppInfo : IAppInfo
{
	public string PackageName => "com.dalvilin.app";
	public string Name => "DalviLin";
	public string VersionString => "1.0";
	public Version Version => new(1, 0);
	public string BuildString => "1";
	public void ShowSettingsUI() { }
	public AppTheme RequestedTheme => AppTheme.Light;
	public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
	public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

/// <summary>
/// Internet access, or none; switching raises ConnectivityChanged on the UI thread.
/// </summary>
sealed class StandInConnectivity(bool online, UiThread ui) : IConnectivity
{
	public NetworkAccess NetworkAccess => online ? NetworkAccess.Internet : NetworkAccess.None;

	public IEnumerable<ConnectionProfile> ConnectionProfiles =>
		online ? [ConnectionProfile.WiFi] : [];

	public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

	public void Switch(bool nowOnline)
	{
		online = nowOnline;
		ui.Dispatch(() => ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles)));
	}
}

/// <summary>
/// The browser and the apps that open links (mail): each prints what it was asked to open.
/// </summary>
sealed class StandInBrowser(TextWriter screen) : IBrowser, ILauncher
{
	public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
	{
		screen.WriteLine($"BROWSER {uri.OriginalString}");
		return Task.FromResult(true);
	}

	public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

	public Task<bool> OpenAsync(Uri uri)
	{
		screen.WriteLine($"LAUNCH {uri.OriginalString}");
		return Task.FromResult(true);
	}

	public Task<bool> OpenAsync(OpenFileRequest request)
	{
		screen.WriteLine($"LAUNCH {request.File?.FullPath}");
		return Task.FromResult(true);
	}

	public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

static class Essentials
{
	/// <summary>
	/// Calls the internal setter through which a platform head gives a facade its implementation.
	/// </summary>
	public static void Install(Type facade, string setter, params object[] implementation) =>
		facade.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, implementation);
}
