/*
 * One parameterless method, GenerateEnumDictionary, that returns nothing, so any result comes from
 * side effects.
 */
namespace Reptile
{
	public interface ICollectionGenerator
	{
		void GenerateEnumDictionary();
	}
}
