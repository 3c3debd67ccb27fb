namespace DalviLin.WeakReferenceMessages;

/// <summary>
/// Reload the headlines; bScrollTop also scrolls the list back to the top.
/// </summary>
public record ReloadDR(bool bScrollTop);

/// <summary>
/// Scroll the headlines list to the item at scrollToPosition.
/// </summary>
public record ScrollTo(int scrollToPosition);

/// <summary>
/// The app came back from sleep.
/// </summary>
public record Resume;

public record TabletHome;

public record TabletBack;

public record TabletReload;
