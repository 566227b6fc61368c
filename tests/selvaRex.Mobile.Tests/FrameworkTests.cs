/*
 * Checks framework members directly, without the app: ViewModelBase's indicator states, the value
 * converters, Latin–Arabic transliteration, the fingerprint builder and header value conversion.
 * With no Collection attribute, the class does not take AppFixture and touches no shared app
 * state.
 */
using Nexsoft.Core.Utilities;
using Nexsoft.Core.Utilities.Fingerprint;
using Nexsoft.Mobile.Framework.Converters;
using Nexsoft.Mobile.Framework.MVVM;
using LibMessageType = selvaRex.Mobile.Lib.Models.MessageType;

namespace selvaRex.Mobile.Tests;

// The rules the framework's members carry, as the app's callers rely on them.
public class FrameworkTests
{
    [Fact]
    public async Task Indicators_set_busy_and_message_state()
    {
        var vm = new ViewModelBase();
        var changed = new List<string>();
        // Records every raised property name, so the test can see that bindings on IsNotBusy get
        // told when busy changes.
        vm.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        await vm.SetLoadingIndicator("Chargement");
        Assert.True(vm.IsBusy && !vm.IsNotBusy);
        Assert.Equal("Chargement", vm.LoadingText);
        Assert.Contains(nameof(vm.IsNotBusy), changed);

        await vm.SetErrorIndicator("Erreur", "détail");
        // The error indicator sets type, message and description together and clears busy.
        Assert.Equal((MessageType.Error, "Erreur", "détail", false), (vm.MessageType, vm.Message, vm.MessageDescription, vm.IsBusy));

        // Setting loading first makes the next check show that the no-internet indicator clears
        // busy again rather than leaving it set.
        await vm.SetLoadingIndicator();
        await vm.SetInternetNotAvailableIndicators();
        Assert.Equal((MessageType.NoInternet, "Internet non disponible !", true), (vm.MessageType, vm.Message, vm.IsNotBusy));

        await vm.SetNoneIndicator();
        // The none indicator resets the type to None and also leaves the model not busy.
        Assert.Equal((MessageType.None, false), (vm.MessageType, vm.IsBusy));
    }

    [Fact]
    public void Converters()
    {
        // Each converter is called with a bool target, no parameter and no culture.
        object C(IValueConverter c, object v) => c.Convert(v, typeof(bool), null, null);
        // An empty string counts as empty, and so does null for StringEmptyConverter.
        Assert.Equal(new object[] { true, false, false, true }, new object[] { C(new StringNotEmptyConverter(), "a"), C(new StringNotEmptyConverter(), ""), C(new StringEmptyConverter(), "a"), C(new StringEmptyConverter(), null) });
        // InverseBooleanConverter gives true for null, and its ConvertBack of true gives false.
        Assert.Equal(new object[] { false, true, true, false }, new object[] { C(new BoolNegationConverter(), true), C(new BoolNegationConverter(), false), C(new InverseBooleanConverter(), null), new InverseBooleanConverter().ConvertBack(true, typeof(bool), null, null) });
        // An empty string is not null, so IsNotNullConverter gives true for it.
        Assert.Equal(new object[] { true, false, false, true }, new object[] { C(new IsNullConverter(), null), C(new IsNullConverter(), 1), C(new IsNotNullConverter(), null), C(new IsNotNullConverter(), "") });
    }

    /// <summary>
    /// Words are converted one by one with the space between them kept; empty input gives empty
    /// output.
    /// </summary>
    [Theory]
    [InlineData("Yassine", "ياسين")]
    [InlineData("Karim Amina", "كاريم امينا")]
    [InlineData("", "")]
    public void Latin_to_arabic(string latin, string arabic) => Assert.Equal(arabic, TransLiterated.LatinToArabic(latin));

    /// <summary>
    /// The conversion is no round trip: Yassine becomes the Arabic that comes back here as Yasin,
    /// and the vowel marks in the second case add no Latin letters.
    /// </summary>
    [Theory]
    [InlineData("ياسين", "Yasin")]
    [InlineData("وَلِيد شريف", "Wlid Chrif")]
    public void Arabic_to_latin(string arabic, string latin) => Assert.Equal(latin, TransLiterated.ArabicToLatin(arabic));

    record Device(string Id, int Version);

    [Fact]
    public void Fingerprint_is_stable_and_tells_inputs_apart()
    {
        // The print is built from Id and Version only, hashed with SHA-1.
        var print = FingerprintBuilder<Device>.Builder().For(x => x.Id).For(x => x.Version).Build(Algorithms.SHA1);
        Assert.Equal(print(new("a", 1)), print(new("a", 1)));
        // SHA-1 gives 20 bytes, printed as 40 lowercase hex digits.
        Assert.Matches("^[0-9a-f]{40}$", print(new("a", 1)));
        // Changing only Version, 1 to 2, must change the print.
        Assert.NotEqual(print(new("a", 1)), print(new("a", 2)));
    }

    /// <summary>
    /// A header value may name the enum member either by its number or by its name: both 11 and
    /// Notes give Notes.
    /// </summary>
    [Theory]
    [InlineData("11", typeof(LibMessageType), LibMessageType.Notes)]
    [InlineData("Notes", typeof(LibMessageType), LibMessageType.Notes)]
    [InlineData("42", typeof(int), 42)]
    [InlineData("", typeof(Guid?), null)]
    public void Header_values_convert(string value, Type type, object? expected) => Assert.Equal(expected, Converter.Convert(value, type));

    [Fact]
    public void Header_guid_converts() => Assert.Equal(Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e"), Converter.Convert("0f8fad5b-d9cb-469f-a165-70867728950e", typeof(Guid?)));
}
