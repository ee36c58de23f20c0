// Stand-in for StandaloneFileBrowser: only the namespace SFB, which src/ imports but does not use.
namespace SFB
{
	internal static class NamespacePlaceholder
	{
	}
}
