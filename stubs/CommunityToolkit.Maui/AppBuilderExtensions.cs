// Stand-in for CommunityToolkit.Maui (not served by any registry here): the builder hook that
// MauiProgram calls. The toolkit pieces DalviLin uses need no registration on this build.
namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
	public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
