// Stand-in for the phone or tablet: the console that starts it. Commands come one a line on
// standard input (show, tap N, pull, back, sleep, resume, offline, online, wait S, quit).
using DalviLin.Device;

string data = Path.Combine(Path.GetTempPath(), "dalvilin-device");
var idiom = DeviceIdiom.Phone;
var platform = DevicePlatform.Android;
bool offline = false;
for (int i = 0; i < args.Length; i++)
{
	switch (args[i])
	{
		case "--data": data = args[++i]; break;
		case "--idiom": idiom = DeviceIdiom.Create(args[++i].ToLowerInvariant() == "tablet" ? "Tablet" : "Phone"); break;
		case "--platform": platform = DevicePlatform.Create(args[++i].ToLowerInvariant() == "ios" ? "iOS" : "Android"); break;
		case "--offline": offline = true; break;
		default:
			Console.Error.WriteLine("usage: DalviLin.Device [--idiom phone|tablet] [--platform android|ios] [--data DIR] [--offline]");
			return 2;
	}
}

var device = DeviceStandIn.Start(new DeviceOptions(data, idiom, platform, offline), Console.Out);
string? line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
	device.Run(line);
device.Dispose();
return 0;
