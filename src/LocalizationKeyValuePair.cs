/*
 * One serializable localization entry, pairing a key with its text.
 */
using System;

namespace Reptile
{
    [Serializable]
    public struct LocalizationKeyValuePair
    {
        public string key;
        public string value;
    }
}
