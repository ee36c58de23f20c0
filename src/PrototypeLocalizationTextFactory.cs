/*
 * Declares the localization interfaces. A loader yields a reader that returns every localization
 * group for a language. A parser reports how many keys it has and returns a key-value pair by key
 * index and language. A formatter inserts strings into a piece of game text.
 */
using System;
using UnityEngine;

namespace Reptile
{
    public interface ILocalizationFileParser : IDisposable
	{
		int AmountOfLocalizationKeys { get; }

		string Name { get;  }
    
		LocalizationKeyValuePair GetKeyValueForLanguage(int keyIndex, SystemLanguage systemLanguage);
    }
    public interface IGameTextFormatter : IDisposable {
		string FormatGameText(string textToFormat, string[] textsToInsert);
    }
    public interface ILocalizationFileLoader {
        ILocalizationFileReader Load();
        /// <summary>
        /// Dispose is declared here directly instead of through IDisposable, so a loader doesn't
        /// fit a using statement and needs an explicit Dispose call.
        /// </summary>
        void Dispose();
    }
    public interface ILocalizationFileReader : IDisposable {
        LocalizationGroup[] GetAllLocalizationGroups(SystemLanguage language);
    }
}
