using System.Collections.Generic;
using System.Linq;

namespace Reptile
{
    public static class SerializedLibraryUtility
    {
        // This method takes a dictionary with string keys and converts it to a dictionary with enum keys.
        public static Dictionary<T, U> GenerateCollection<T, U>(IEqualityComparer<T> equalityComparer, Dictionary<string, U> copyFromDictionary) where T : struct
        {
            Dictionary<T, U> newDictionary = new Dictionary<T, U>(equalityComparer);
            
            foreach (var pair in copyFromDictionary)
            {
                // convert the key from string to the enum type
                T key = default;
                // generate the collection dictionaries for all collection objects, skipped ones too,
                // as MusicLibrary reads every serialized playlist
                if (pair.Value is ICollectionGenerator)
                    (pair.Value as ICollectionGenerator).GenerateEnumDictionary();

                // When the string is not a name of T, the entry is skipped rather than stored
                // under default(T).
                if (!System.Enum.TryParse<T>(pair.Key, out key))
                    continue;

                newDictionary.Add(key, pair.Value);
            }

            return newDictionary;
        }
    }
}
