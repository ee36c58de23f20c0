/*
 * Disposable lookup of localization groups: dialogue groups by scene name, the text group, or any
 * group by name.
 */
using System;

namespace Reptile
{
    public interface IEditorGameTextLocalizer : IDisposable
    {
        LocalizationGroup GetDialogueLocalizationGroup(string sceneName);
        LocalizationGroup GetTextLocalizationGroup();
        LocalizationGroup GetLocalizationGroup(string localizationGroupName);
    }
}
