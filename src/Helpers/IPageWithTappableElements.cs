/*
 * Declares two standard event-handler methods that a page supplies for headline and image taps.
 */
namespace DalviLin.Helpers
{
    public interface IPageWithTappableElements
    {
        void OnHeadlineTapped(object? sender, EventArgs e);
        void OnImageTapped(object? sender, EventArgs e);
    }
}
