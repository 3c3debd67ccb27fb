// Stand-in for the phone or tablet: its screen, drawn as text. A CollectionView's items are created
// from its ItemTemplate with each item as BindingContext and added as its logical children, as a
// platform's handler does when the list changes; every element a finger can act on gets a number.
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using CommunityToolkit.Maui.Behaviors;
using DalviLin.Services;
using Plugin.MauiMTAdmob.Controls;

namespace DalviLin.Device;

sealed class Screen(TextWriter output)
{
	TextWriter output = output;
	readonly Dictionary<CollectionView, List<(object Item, View View)>> shownItems = new();
	List<Action> touchables = new();
	Page? drawnPage;

	static readonly MethodInfo sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;

	/// <summary>
	/// Gives a CollectionView what its platform handler would: items drawn when its source
	/// changes, and scroll requests carried out (printed).
	/// </summary>
	public void Attach(CollectionView list)
	{
		if (shownItems.ContainsKey(list))
			return;
		shownItems[list] = new();
		list.ScrollToRequested += (_, e) => output.WriteLine($"SCROLL {e.Index}");
		INotifyCollectionChanged? source = null;
		void Follow()
		{
			if (source != null)
				source.CollectionChanged -= OnItemsChanged;
			source = list.ItemsSource as INotifyCollectionChanged;
			if (source != null)
				source.CollectionChanged += OnItemsChanged;
			ShowItems(list);
		}
		void OnItemsChanged(object? sender, NotifyCollectionChangedEventArgs e) => ShowItems(list);
		list.PropertyChanged += (_, e) =>
		{
			if (e.PropertyName == nameof(ItemsView.ItemsSource))
				Follow();
		};
		Follow();
	}

	void ShowItems(CollectionView list)
	{
		var shown = shownItems[list];
		var items = (list.ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? [];
		var kept = new List<(object Item, View View)>();
		foreach (var item in items)
		{
			int at = shown.FindIndex(s => ReferenceEquals(s.Item, item));
			if (at >= 0)
			{
				kept.Add(shown[at]);
				shown.RemoveAt(at);
				continue;
			}
			var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
			if (template?.CreateContent() is not View view)
				continue;
			view.BindingContext = item;
			list.AddLogicalChild(view);
			kept.Add((item, view));
		}
		foreach (var gone in shown)
			list.RemoveLogicalChild(gone.View);
		shownItems[list] = kept;
	}

	/// <summary>
	/// Prints the page: theme, status bar, title, then each element in order.
	/// </summary>
	public void Draw(Page page)
	{
		touchables = new();
		drawnPage = page;
		output.WriteLine($"== {page.GetType().Name} | theme {Application.Current!.RequestedTheme} | title \"{page.Title}\"");
		foreach (var statusBar in page.Behaviors.OfType<StatusBarBehavior>())
			output.WriteLine($"  status bar {statusBar.StatusBarColor.ToArgbHex()} {statusBar.StatusBarStyle}");
		if (page is ContentPage content)
			Draw(content.Content, 1, true);
		output.WriteLine("==");
	}

	/// <summary>
	/// The numbers of the last drawing of this page, or of the page as it is now when it was not
	/// drawn since it came on top.
	/// </summary>
	public Action? Touchable(int number, Page page)
	{
		if (page != drawnPage)
		{
			var screen = output;
			output = TextWriter.Null;
			Draw(page);
			output = screen;
		}
		return number >= 1 && number <= touchables.Count ? touchables[number - 1] : null;
	}

	void Draw(Element? element, int depth, bool visible)
	{
		if (element is VisualElement { IsVisible: false } || element == null || !visible)
			return;
		string indent = new(' ', depth * 2);
		string Touch(Action action)
		{
			touchables.Add(action);
			return $"[{touchables.Count}] ";
		}
		string Press(View button) => button.IsEnabled ? Touch(() => ((IButton)button).Clicked()) : "";
		string TapOf(View view) =>
			view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } tap
				? Touch(() => sendTapped.Invoke(tap, [view, null]))
				: "";

		switch (element)
		{
			case CollectionView list:
				Attach(list);
				if (shownItems[list].Count == 0 && list.EmptyView is string empty)
					output.WriteLine($"{indent}{empty}");
				foreach (var (_, view) in shownItems[list])
					Draw(view, depth + 1, true);
				return;
			case Label label:
				output.WriteLine($"{indent}{TapOf(label)}label \"{Flat(label.FormattedText?.ToString() ?? label.Text)}\"{SpanStyles(label)}");
				return;
			case DRImage image:
				output.WriteLine($"{indent}{TapOf(image)}image {image.ImageUrl} {image.WidthRequest:0.##}x{image.HeightRequest:0.##}{(image.Source == null ? " (no picture yet)" : "")}");
				return;
			case Image image:
				output.WriteLine($"{indent}{TapOf(image)}image {Source(image.Source)} {image.WidthRequest:0.##}x{image.HeightRequest:0.##}");
				return;
			case ImageButton button:
				output.WriteLine($"{indent}{Press(button)}button {Source(button.Source)}{(button.IsEnabled ? "" : " (disabled)")}");
				return;
			case Button button:
				output.WriteLine($"{indent}{Press(button)}button \"{button.Text}\"{(button.IsEnabled ? "" : " (disabled)")}");
				return;
			case Switch toggle:
				string state = (toggle.IsToggled ? "on" : "off") + (toggle.IsEnabled ? "" : " (disabled)");
				output.WriteLine($"{indent}{(toggle.IsEnabled ? Touch(() => toggle.IsToggled = !toggle.IsToggled) : "")}switch {state}");
				return;
			case WebView web:
				output.WriteLine($"{indent}web view {(web.Source as UrlWebViewSource)?.Url}");
				return;
			case MTAdView ad:
				output.WriteLine($"{indent}ad slot {ad.AdsId} {ad.WidthRequest:0.##}x{ad.HeightRequest:0.##}");
				return;
			case ActivityIndicator { IsRunning: true }:
				output.WriteLine($"{indent}busy");
				return;
			case BoxView rule when rule.BackgroundColor is { Alpha: > 0 } && rule.HeightRequest > 0:
				output.WriteLine($"{indent}----");
				return;
		}
		if (element is IVisualTreeElement container)
			foreach (var child in container.GetVisualChildren().OfType<Element>())
				Draw(child, depth, true);
	}

	static string Flat(string? text) => (text ?? "").Replace("\r", "").Replace("\n", " / ");

	static string Source(ImageSource? source) => source switch
	{
		FileImageSource file => file.File,
		UriImageSource uri => uri.Uri?.OriginalString ?? "",
		null => "(none)",
		_ => "(picture)"
	};

	/// <summary>
	/// The distinct styles of a formatted label's spans: font, size, attributes, colour.
	/// </summary>
	static string SpanStyles(Label label)
	{
		if (label.FormattedText == null)
			return "";
		var styles = label.FormattedText.Spans
			.Where(s => !string.IsNullOrWhiteSpace(s.Text))
			.Select(s => $"{s.FontFamily} {s.FontSize:0.##} {s.FontAttributes} {s.TextDecorations} {s.TextColor?.ToArgbHex() ?? "default"}")
			.Distinct();
		return " {" + string.Join("; ", styles) + "}";
	}
}
