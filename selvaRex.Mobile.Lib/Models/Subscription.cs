/*
 * Models a subscription, its stored row, and the observable entries shown in views. Subscription
 * picks the parent's or the student's features according to Profile, orders them by Order, and
 * wraps each one in a UserFeature whose Unreads drives the Bagde text. SubscriptionDto copies the
 * chosen person's names and photo into the Subscription table. SubscriptionInfo and UserFeature
 * raise change notifications for bound views.
 */
using Microsoft.Maui.Controls;

namespace selvaRex.Mobile.Lib.Models;

public class Subscription
{
    public Subscription(Guid id, Profile profile, bool active, int status, bool @protected, string? password, string? language, ParentUser? parent, StudentUser? student)
    {
        Id = id;
        Profile = profile;
        Active = active;
        Status = status;
        Protected = @protected;
        Password = password;
        Language = language;
        Parent = parent;
        Student = student;
        // A Parent profile reads the parent's features, and any other profile reads the student's.
        // A null person or feature list gives an empty list, not null. Features with Order 3, 1, 2
        // end up as 1, 2, 3.
        Features = (profile == Profile.Parent ? parent?.Features : student?.Features)?.OrderBy(f => f.Order).Select(f => new UserFeature(f)).ToList() ?? [];
    }

    public Guid Id { get; }
    public Profile Profile { get; }
    public bool Active { get; }
    public int Status { get; }
    public bool Protected { get; set; }
    public string? Password { get; set; }
    public string? Language { get; set; }
    public ParentUser? Parent { get; }
    public StudentUser? Student { get; }
    public IEnumerable<MessageUser>? MessageReceivers { get; set; }
    public IEnumerable<MessageDocumentRequestType>? MessageDocumentRequestTypes { get; set; }
    public List<UserFeature> Features { get; }

    /// <summary>
    /// Uses the parent's Children when present. Otherwise a set Student gives a one-item list, and
    /// with neither the result is empty.
    /// </summary>
    public IEnumerable<StudentUser> GetChildren() => Parent?.Children ?? (Student is null ? [] : [Student]);

    public ParentUser? GetParent() => Parent;

    /// <summary>
    /// A null or unknown childId matches no child and gives an empty list.
    /// </summary>
    public IEnumerable<Teacher> GetTeachers(Guid? childId) => GetChildren().FirstOrDefault(c => c.Id == childId)?.Teachers ?? [];

    /// <summary>
    /// Returns null when no feature matches.
    /// </summary>
    public string? GetFeatureTitle(FeatureEnum? feature) => Features.FirstOrDefault(f => f.Enum == feature)?.Title?.ToString();

    public void UpdateUnread(FeatureEnum feature, int count)
    {
        var f = Features.FirstOrDefault(x => x.Enum == feature);
        // An unknown feature is ignored.
        if (f is not null) f.Unreads = count;
    }

    public void UpdateUnreadMinus(FeatureEnum feature, int count)
    {
        var f = Features.FirstOrDefault(x => x.Enum == feature);
        // Clamped at zero: with 2 unreads, subtracting 5 leaves 0, not -3.
        if (f is not null) f.Unreads = Math.Max(0, f.Unreads - count);
    }
}

[Table("Subscription")]
public record SubscriptionDto
{
    public SubscriptionDto() { }

    public SubscriptionDto(Subscription sub)
    {
        // Names and photo come from the parent for a Parent profile and from the student
        // otherwise. A null person leaves them all null.
        Person? p = sub.Profile == Profile.Parent ? sub.Parent : sub.Student;
        Id = sub.Id;
        Profile = sub.Profile;
        Active = sub.Active;
        Status = sub.Status;
        Protected = sub.Protected;
        Password = sub.Password;
        Language = sub.Language;
        FirstName = p?.FirstName;
        LastName = p?.LastName;
        ArabicFirstName = p?.ArabicFirstName;
        ArabicLastName = p?.ArabicLastName;
        Photo = p?.Photo;
    }

    [PrimaryKey]
    public Guid Id { get; init; }
    public Profile Profile { get; init; }
    public bool Active { get; init; }
    public int Status { get; init; }
    public bool Protected { get; init; }
    public string? Password { get; init; }
    public string? Language { get; init; }
    public string? FirstName { get; init; }
    public string? LastName { get; init; }
    public string? ArabicFirstName { get; init; }
    public string? ArabicLastName { get; init; }
    public byte[]? Photo { get; init; }
}

public partial class SubscriptionInfo : ObservableObject
{
    public Guid Id { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? ArabicFirstName { get; set; }
    public string? ArabicLastName { get; set; }
    public Profile Profile { get; set; }
    public byte[]? Photo { get; set; }
    public bool Protected { get; set; }
    public string? Password { get; set; }
    [Ignore]
    public Language? ProfileName { get; set; }
    /// <summary>
    /// Last name comes first, with one space. Null parts become empty strings, so a missing first
    /// name leaves a trailing space.
    /// </summary>
    public string Name => LastName + ' ' + FirstName;
    public ImageSource? Picture => Photo.ToImage();

    /// <summary>
    /// The generator turns this field into an IsRunning property with change notification. The
    /// property: target puts Ignore on that property, so SQLite-net does not map it.
    /// </summary>
    [ObservableProperty]
    [property: Ignore]
    bool isRunning;
}

public record Feature(int Code, Language Title, Language Description, int Order)
{
    /// <summary>
    /// Casts Code with no range check, so a code with no matching member still gives a FeatureEnum
    /// value.
    /// </summary>
    public FeatureEnum Enum => (FeatureEnum)Code;
}

public partial class UserFeature : ObservableObject
{
    public UserFeature(Feature feature)
    {
        Enum = feature.Enum;
        Title = feature.Title;
        Order = feature.Order;
    }

    public FeatureEnum Enum { get; }
    public Language Title { get; }
    public int Order { get; }
    /// <summary>
    /// The file name is the member name lowercased, with "icn" in front and ".png" after it.
    /// </summary>
    public ImageSource Image => ImageSource.FromFile($"icn{Enum.ToString().ToLowerInvariant()}.png");
    public string Bagde => Unreads > 0 ? Unreads.ToString() : string.Empty;

    /// <summary>
    /// Bagde is also notified whenever Unreads changes, so a bound badge updates with it. It shows
    /// nothing at 0 and the number above 0.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Bagde))]
    int unreads;
}

public record SubFeatures(IEnumerable<Feature>? Features, Dictionary<Guid, IEnumerable<Feature>>? ChildrenFeatures);

public record FeaturesResponse(IEnumerable<Feature>? Features, Dictionary<Guid, IEnumerable<Feature>>? ChildrenFeatures);

public record ParentUserBase(Guid Id, string? FirstName, string? LastName, string? ArabicFirstName, string? ArabicLastName, byte[]? Photo, IEnumerable<ExtraData>? ExtraData);
