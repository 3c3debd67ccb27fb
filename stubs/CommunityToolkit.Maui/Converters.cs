// Stand-in for CommunityToolkit.Maui (not served by any registry here). MainHeadlinesPage.cs imports
// the CommunityToolkit.Maui.Converters namespace and uses none of its converters; this type only
// gives that namespace a member so the import resolves.
namespace CommunityToolkit.Maui.Converters;

static class ConvertersNamespace
{
}
