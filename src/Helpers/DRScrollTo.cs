using DalviLin.Views;

namespace DalviLin.Helpers;

public static class DRScrollTo
{
    /// <summary>
    /// Scrolls the headlines list so the item at index is at the top.
    /// </summary>
    public static void MainPageScrollTo(int index)
    {
        MainThread.BeginInvokeOnMainThread(() =>
            MainHeadlinesPage.drCollectionView.ScrollTo(index, position: ScrollToPosition.Start, animate: true));
    }
}
