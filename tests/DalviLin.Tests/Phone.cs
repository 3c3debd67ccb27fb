using CommunityToolkit.Mvvm.Messaging;
using DalviLin.Device;

namespace DalviLin.Tests;

/// <summary>
/// The app on the device stand-in, started as the platform starts it, with a fresh data folder
/// unless one is given; what the screen shows is kept in Screen.
/// </summary>
sealed class Phone : IDisposable
{
    readonly ScreenLog screen = new();
    public DeviceStandIn Device { get; }
    public string DataFolder { get; }

    public Phone(DeviceIdiom? idiom = null, DevicePlatform? platform = null, bool offline = false, string dataFolder = null)
    {
        DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("dalvilin-test").FullName;
        Device = DeviceStandIn.Start(new DeviceOptions(DataFolder, idiom ?? DeviceIdiom.Phone, platform ?? DevicePlatform.Android, offline), screen);
    }

    public string Screen => screen.Text;

    /// <summary>
    /// Runs the commands, one a line, and returns what the screen printed meanwhile.
    /// </summary>
    public string Run(params string[] commands)
    {
        int from = screen.Text.Length;
        foreach (var command in commands)
            Device.Run(command);
        return screen.Text[from..];
    }

    public string Show() => Run("show");

    /// <summary>
    /// Lets background work run until the condition holds, at most 20 seconds.
    /// </summary>
    public void WaitUntil(Func<bool> condition)
    {
        for (int i = 0; i < 200 && !condition(); i++)
            Device.Run("wait 0.1");
        Assert.True(condition(), "the device did not get there in time");
    }

    /// <summary>
    /// The number the page gives the first touchable line that holds the text.
    /// </summary>
    public static int Number(string page, string text) =>
        int.Parse(System.Text.RegularExpressions.Regex.Match(page, @"\[(\d+)\] [^\n]*" + System.Text.RegularExpressions.Regex.Escape(text)).Groups[1].Value);

    /// <summary>
    /// Lets background work run until the page shows the text.
    /// </summary>
    public string ShowWhen(string text)
    {
        for (int i = 0; i < 200; i++)
        {
            string shown = Show();
            if (shown.Contains(text))
                return shown;
            Device.Run("wait 0.1");
        }
        throw new Xunit.Sdk.XunitException($"the page never showed {text}:\n{Show()}");
    }

    bool off;

    public void Dispose()
    {
        if (off)
            return;
        off = true;
        Device.Dispose();
        // The app's process ends with the device: nothing it registered answers the next one.
        WeakReferenceMessenger.Default.Reset();
    }

    sealed class ScreenLog : StringWriter
    {
        public string Text
        {
            get { lock (this) return ToString(); }
        }

        public override void Write(char value)
        {
            lock (this) base.Write(value);
        }

        public override void Write(string value)
        {
            lock (this) base.Write(value);
        }

        public override void WriteLine(string value)
        {
            lock (this) base.WriteLine(value);
        }
    }
}
