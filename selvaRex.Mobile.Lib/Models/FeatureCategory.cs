/*
 * Defines a fixed set of seven feature categories, each pairing an enum code with a four-language
 * title, a sort order, an initial expanded flag and an icon class string. GetAll returns the
 * shared instances sorted by Order, and Get maps an enum code back to its shared instance.
 */
using Microsoft.Maui.Controls;

namespace selvaRex.Mobile.Lib.Models;

public record FeatureCategory(FeatureCategoryEnum Code, Language? Title, int Order, bool Expanded, string Icon)
{
    /// <summary>
    /// Order values run from 1 to 7, and only the first three categories start expanded.
    /// </summary>
    public static readonly FeatureCategory Dashboard = new(FeatureCategoryEnum.Dashboard, new("Tableau de bord", "لوحة رئيسية", "Dashboard", "Panel"), 1, true, "e-icons e-signal");
    public static readonly FeatureCategory Info = new(FeatureCategoryEnum.Info, new("Information", "معلومات", "Information", "Información"), 2, true, "e-icons e-documents");
    public static readonly FeatureCategory Events = new(FeatureCategoryEnum.Events, new("Événements", "فعاليات", "Events", "Eventos"), 3, true, "e-icons e-MT_month");
    public static readonly FeatureCategory Communication = new(FeatureCategoryEnum.Communication, new("Communication", "تواصل", "Communication", "Comunicación"), 4, false, "e-icons e-mail-message");
    public static readonly FeatureCategory Finance = new(FeatureCategoryEnum.Finance, new("Finance", "شؤون مالية", "Finance", "Finanzas"), 5, false, "e-icons e-table-01");
    public static readonly FeatureCategory Pedagogy = new(FeatureCategoryEnum.Pedagogy, new("Pédagogie", "أصول تربية", "Pedagogy", "Pedagogía"), 6, false, "e-icons e-lower-case");
    public static readonly FeatureCategory Other = new(FeatureCategoryEnum.Other, new("Autres", "معلومات اخرى", "Others", "Otros"), 7, false, "e-icons e-organize");

    public FeatureCategoryEnum Enum => Code;
    /// <summary>
    /// Throws if Title is null; otherwise gives the title in the current culture's language through
    /// Language.ToString.
    /// </summary>
    public override string? ToString() => Title!.ToString();
    /// <summary>
    /// The result follows the Order values, not the order of the list literal, so changing an Order
    /// value changes where that category appears.
    /// </summary>
    public static IEnumerable<FeatureCategory> GetAll() => new List<FeatureCategory> { Dashboard, Info, Events, Communication, Finance, Pedagogy, Other }.OrderBy(x => x.Order);

    public static FeatureCategory Get(FeatureCategoryEnum category)
    {
        // Codes without their own arm, including Other and any undefined enum value, resolve to
        // the Other instance.
        return category switch
        {
            FeatureCategoryEnum.Dashboard => Dashboard,
            FeatureCategoryEnum.Info => Info,
            FeatureCategoryEnum.Events => Events,
            FeatureCategoryEnum.Communication => Communication,
            FeatureCategoryEnum.Finance => Finance,
            FeatureCategoryEnum.Pedagogy => Pedagogy,
            _ => Other
        };
    }
}
