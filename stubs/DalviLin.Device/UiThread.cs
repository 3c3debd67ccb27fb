// Stand-in for the phone or tablet: its main (UI) thread. One thread runs a loop over a queue; work
// from other threads (the app's timer, downloads, awaits that return to the UI) is posted to it, as
// a platform's main looper does.
using System.Collections.Concurrent;

namespace DalviLin.Device;

sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
	readonly BlockingCollection<Action> queue = new();
	readonly Thread thread;
	readonly Action<Exception> crashed;

	public UiThread(Action<Exception> crashed)
	{
		this.crashed = crashed;
		thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
		thread.Start();
	}

	void Loop()
	{
		SetSynchronizationContext(this);
		foreach (var action in queue.GetConsumingEnumerable())
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				crashed(e);
			}
		}
	}

	public bool IsUiThread => Thread.CurrentThread == thread;

	public void Stop() => queue.CompleteAdding();

	/// <summary>
	/// Runs the function on the UI thread and waits for its result; its exception is rethrown here.
	/// </summary>
	public T Run<T>(Func<T> function)
	{
		if (IsUiThread)
			return function();
		var done = new TaskCompletionSource<T>();
		queue.Add(() =>
		{
			try { done.SetResult(function()); }
			catch (Exception e) { done.SetException(e); }
		});
		return done.Task.GetAwaiter().GetResult();
	}

	public override void Post(SendOrPostCallback callback, object? state) => Dispatch(() => callback(state));

	public override void Send(SendOrPostCallback callback, object? state) => Run(() => { callback(state); return true; });

	public override SynchronizationContext CreateCopy() => this;

	public bool IsDispatchRequired => !IsUiThread;

	/// <summary>
	/// Queues the action for the UI thread; once the device is off, nothing runs any more.
	/// </summary>
	public bool Dispatch(Action action)
	{
		try
		{
			return queue.TryAdd(action);
		}
		catch (InvalidOperationException)
		{
			return false;
		}
	}

	public bool DispatchDelayed(TimeSpan delay, Action action)
	{
		Task.Delay(delay).ContinueWith(_ => Dispatch(action));
		return true;
	}

	public IDispatcherTimer CreateTimer() => new UiTimer(this);

	public IDispatcher? GetForCurrentThread() => this;

	sealed class UiTimer(UiThread ui) : IDispatcherTimer
	{
		Timer? timer;

		public TimeSpan Interval { get; set; }
		public bool IsRepeating { get; set; } = true;
		public bool IsRunning => timer != null;
		public event EventHandler? Tick;

		public void Start()
		{
			Stop();
			timer = new Timer(_ => ui.Dispatch(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
		}

		public void Stop()
		{
			timer?.Dispose();
			timer = null;
		}

		void OnTick()
		{
			if (!IsRepeating)
				Stop();
			Tick?.Invoke(this, EventArgs.Empty);
		}
	}
}
