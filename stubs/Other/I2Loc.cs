// Stand-in for I2 Localization: only the namespace I2.Loc, which src/ imports but does not use.
namespace I2.Loc
{
	internal static class NamespacePlaceholder
	{
	}
}
