// Stand-in for Rewired: only the namespaces Rewired.Data.Mapping and Rewired.UI.ControlMapper, which src/ imports but does not use.
namespace Rewired.Data.Mapping
{
	internal static class NamespacePlaceholder
	{
	}
}

namespace Rewired.UI.ControlMapper
{
	internal static class NamespacePlaceholder
	{
	}
}
