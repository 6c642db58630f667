/*
 * Singleton that loads the built-in JSON localization on Awake, then sets the language from the
 * system language when it is one of six supported ones, falling back to English. Context-menu
 * entries switch the language by hand. GetSystemFont returns the TrueType font of the UILabel on
 * the same object.
 */
using UnityEngine;

public class LocalizationManager : UnityHelpers.MonoSingleton<LocalizationManager>
{
    private UILabel label;

    private void Awake()
    {
        LocalizationExtension.LoadJSONLocalization();

        string languageRequested = Application.systemLanguage.ToString();
        // Arabic can be chosen from the context menu, but a system language of Arabic still falls
        // back to English here.
        if (Application.systemLanguage != SystemLanguage.Polish &&
            Application.systemLanguage != SystemLanguage.Thai &&
            Application.systemLanguage != SystemLanguage.Spanish &&
            Application.systemLanguage != SystemLanguage.Portuguese &&
            Application.systemLanguage != SystemLanguage.Russian &&
            Application.systemLanguage != SystemLanguage.French) {
            languageRequested = "English";
        }

        Localization.language = languageRequested;

    }

    private void Start()
    {
        // GetSystemFont reads this label, so it relies on Start having run.
        label = GetComponent<UILabel>();
    }

    public Font GetSystemFont()
    {
        return label.trueTypeFont;
    }

    #region Context Menu Entries

    [ContextMenu("English")]
    public void SetEnglish()
    {
        Localization.language = "English";
    }

    [ContextMenu("Polish")]
    public void SetPolish()
    {
        Localization.language = "Polish";
    }

    [ContextMenu("Thai")]
    public void SetThai()
    {
        Localization.language = "Thai";
    }

    [ContextMenu("Spanish")]
    public void SetSpanish()
    {
        Localization.language = "Spanish";
    }

    [ContextMenu("Portuguese")]
    public void SetPortuguese()
    {
        Localization.language = "Portuguese";
    }

    [ContextMenu("Russian")]
    public void SetRussian()
    {
        Localization.language = "Russian";
    }

    [ContextMenu("French")]
    public void SetFrench()
    {
        Localization.language = "French";
    }

    [ContextMenu("Arabic")]
    public void SetArabic()
    {
        Localization.language = "Arabic";
    }

    #endregion

    /// <summary>
    /// Only forwards to the singleton base.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
    }
}
