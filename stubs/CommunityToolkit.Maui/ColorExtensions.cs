// Stand-in for CommunityToolkit.Maui.Core's colour extensions (not served by any registry here): the
// channel setters that the TextColorTo animations call.
namespace CommunityToolkit.Maui.Core.Extensions;

public static class ColorExtensions
{
	public static Color WithRed(this Color baseColor, double newR) =>
		Color.FromRgba(newR, baseColor.Green, baseColor.Blue, baseColor.Alpha);

	public static Color WithGreen(this Color baseColor, double newG) =>
		Color.FromRgba(baseColor.Red, newG, baseColor.Blue, baseColor.Alpha);

	public static Color WithBlue(this Color baseColor, double newB) =>
		Color.FromRgba(baseColor.Red, baseColor.Green, newB, baseColor.Alpha);
}
