/*
 * Holds the app's language choice as a singleton. It maps two-letter codes to the supported
 * cultures, applies the chosen culture to the current and default thread cultures and to
 * AppResources, and tracks right-to-left flow for Arabic. Instance stays null until Initialize
 * runs, so Initialize must be called before Instance is read. SetCulture switches the language at
 * run time and raises PropertyChanged with a null name, so every binding through the indexer
 * refreshes.
 */
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Resources;

namespace selvaRex.Mobile.Lib.Helpers;

public class LocalizationResourceManager : INotifyPropertyChanged
{
    static readonly CultureInfo frCulture = new CultureInfo("fr");
    static readonly CultureInfo arCulture = new CultureInfo("ar");
    static readonly CultureInfo enCulture = new CultureInfo("en");
    static readonly CultureInfo esCulture = new CultureInfo("es");
    /// <summary>
    /// Keyed by TwoLetterISOLanguageName, so lookups use codes such as "fr" or "ar"; the invariant
    /// culture sits under its own code, "iv".
    /// </summary>
    static readonly Dictionary<string, CultureInfo> cultures = new Dictionary<string, CultureInfo>
    {
        { CultureInfo.InvariantCulture.TwoLetterISOLanguageName, CultureInfo.InvariantCulture },
        { frCulture.TwoLetterISOLanguageName, frCulture },
        { arCulture.TwoLetterISOLanguageName, arCulture },
        { enCulture.TwoLetterISOLanguageName, enCulture },
        { esCulture.TwoLetterISOLanguageName, esCulture }
    };
    /// <summary>
    /// Language options in display order; Languages hands out a read-only view of this list.
    /// </summary>
    static readonly List<Lang> languages = new List<Lang>
    {
        Lang.French,
        Lang.Arabic,
        Lang.English,
        Lang.Spanish
    };

    public static CultureInfo FrCulture => frCulture;
    public static CultureInfo ArCulture => arCulture;
    public static CultureInfo EnCulture => enCulture;
    public static CultureInfo EsCulture => esCulture;
    public static IReadOnlyList<Lang> Languages => languages.AsReadOnly();

    private static LocalizationResourceManager instance;
    /// <summary>
    /// Starts as "fr", and only SetCulture changes it; the constructor and Initialize read the
    /// culture name into locals instead.
    /// </summary>
    private string culture = "fr";
    private FlowDirection flowDirection = FlowDirection.LeftToRight;

    public FlowDirection FlowDirection => flowDirection;

    private LocalizationResourceManager()
    {
        // GetCurrentCultureName returns "fr" in every case, so construction always applies French
        // and left-to-right flow.
        var culture = GetCurrentCultureName();
        var info = cultures[culture];
        CultureInfo.CurrentCulture = info;
        CultureInfo.DefaultThreadCurrentCulture = info;
        CultureInfo.DefaultThreadCurrentUICulture = info;

        if (culture!.Equals(arCulture.TwoLetterISOLanguageName))
            flowDirection = FlowDirection.RightToLeft;
        else
            flowDirection = FlowDirection.LeftToRight;

        // CurrentCultureInfo reads the field, not the local, so resources take the field's
        // culture.
        AppResources.Culture = CurrentCultureInfo;
    }

    string GetCurrentCultureName()
    {
        return "fr";
    }

    public CultureInfo CurrentCultureInfo => cultures[culture];

    public string CurrentLanguage => culture;

    public static void Initialize()
    {
        // The constructor already sets the current and default cultures; the steps below also set
        // the calling thread's UI culture, which the constructor leaves alone.
        instance = new LocalizationResourceManager();
        var culture = instance.GetCurrentCultureName();
        CultureInfo.CurrentCulture = cultures[culture];
        Thread.CurrentThread.CurrentCulture = CultureInfo.CurrentCulture;
        Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;

        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture;
        CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture;

        if (culture!.Equals(arCulture.TwoLetterISOLanguageName))
            instance.flowDirection = FlowDirection.RightToLeft;
        else
            instance.flowDirection = FlowDirection.LeftToRight;
    }

    public static LocalizationResourceManager Instance => instance;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Resource lookup for bindings; a missing key gives an empty byte array instead of null.
    /// </summary>
    public object this[string resourceKey] =>
        AppResources.ResourceManager.GetObject(resourceKey, AppResources.Culture) ?? Array.Empty<byte>();

    public void SetCulture(CultureInfo cultureInfo)
    {
        SetCulture(cultureInfo.TwoLetterISOLanguageName ?? "fr");
    }

    public void SetCulture(string languague)
    {
        this.culture = languague;
        // Codes missing from the dictionary fall back to French, so "de" becomes "fr".
        if (!cultures.ContainsKey(culture))
            culture = "fr";

        var info = cultures[culture];
        // Thread cultures and flow direction change only when the culture actually differs, but
        // resources and the change notification below are updated on every call.
        if (CultureInfo.CurrentCulture != info)
        {
            CultureInfo.CurrentCulture = info;
            Thread.CurrentThread.CurrentCulture = info;
            Thread.CurrentThread.CurrentUICulture = info;
            CultureInfo.DefaultThreadCurrentCulture = info;
            CultureInfo.DefaultThreadCurrentUICulture = info;

            //rtl
            if (culture!.Equals("ar"))
                flowDirection = FlowDirection.RightToLeft;
            else
                flowDirection = FlowDirection.LeftToRight;
        }

        AppResources.Culture = CurrentCultureInfo;
        // A null property name tells listeners that all properties changed, including indexer
        // values and FlowDirection.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
    }
}
