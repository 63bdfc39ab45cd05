/*
 * Methods meant for buttons that switch the Unity Localization selected locale by code, "en" or
 * "zh-CN", which refreshes localized strings to that language.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;

public class LanguageSwitcher : MonoBehaviour
{
    public void SetEnglish()
    {
        LocalizationSettings.SelectedLocale =
            LocalizationSettings.AvailableLocales.GetLocale("en");
    }

    public void SetChinese()
    {
        LocalizationSettings.SelectedLocale =
            LocalizationSettings.AvailableLocales.GetLocale("zh-CN");
    }
}
