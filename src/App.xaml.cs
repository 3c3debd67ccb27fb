/*
 * Sets up the app: hooks exception logging, builds the service container and picks a root page by
 * device idiom. It also runs a periodic reload through a timer. The timer starts in OnStart, fires
 * at once and then every three minutes, and each tick sends ReloadDR(false) on the default
 * weak-reference messenger. OnSleep records a timestamp and disposes the timer. OnResume only
 * broadcasts Resume, so restarting falls to subscribers calling the public StartTimer.
 */
using System.Runtime.ExceptionServices;

using CommunityToolkit.Mvvm.Messaging;

using DalviLin.Views;
using DalviLin.WeakReferenceMessages;

namespace DalviLin;

public partial class App : Application
{
    bool isTimerRunning = false;

    public Timer? checkForTheLatestDRTime { get; private set; }

    public App()
	{
		this.InitializeComponent();

        AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

        // Builds the container and stores it in Startup.ServiceProvider before either root page
        // below is constructed.
        Startup.ConfigureServices(new ServiceCollection());

        // On an idiom other than Phone or Tablet, MainPage is not set here.
        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            this.MainPage = new NavigationPage(new MainHeadlinesPage());
        else if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            this.MainPage = new NavigationPage(new TabletViews.TabletMainPage());
    }

    protected override void OnSleep()
    {
        base.OnSleep();

        // Stored under this key as local time from DateTime.Now on every sleep.
        Preferences.Set(Helpers.DRVariables.preference_ResumeReload_TimeStamp_Key, DateTime.Now);

        StopTimer();
    }

    protected override void OnResume()
	{
		base.OnResume();

        // MainHeadlinesPage restarts the timer and, after a long sleep, scrolls to the top.
        WeakReferenceMessenger.Default.Send(new Resume());
	}

    protected override void OnStart()
    {
        base.OnStart();

        StartTimer();
    }

    void CurrentDomain_UnhandledException(object? sender, UnhandledExceptionEventArgs e)
    {
        Console.WriteLine("<<< CurrentDomain_UnhandledException : Details: " + e.ExceptionObject + " >>>");
    }

    void CurrentDomain_FirstChanceException(object? sender, FirstChanceExceptionEventArgs e)
    {
        Console.WriteLine("<<< CurrentDomain_FirstChanceException : Details: " + e.Exception.ToString() + " >>>");
    }

    public void StartTimer()
    {
        // Guard stops a second OnStart from creating a second timer alongside the first. A
        // callback still running when StopTimer ran may set the flag again, so a stopped timer
        // (null) is started anew.
        if (isTimerRunning && checkForTheLatestDRTime != null)
            return;

        checkForTheLatestDRTime = new Timer(TimerCallback, null, TimeSpan.Zero, TimeSpan.FromMinutes(3));

        isTimerRunning = true;          
    }

    void StopTimer()
    {
        if (checkForTheLatestDRTime != null)
        {
            checkForTheLatestDRTime.Dispose();
            // Clearing the field lets the StartTimer guard create a fresh timer on the next start.
            checkForTheLatestDRTime = null;
            isTimerRunning = false;
        }
    }

    void TimerCallback(object? state)
    {
        isTimerRunning = true;

        WeakReferenceMessenger.Default.Send(new ReloadDR(false));
    }
}
