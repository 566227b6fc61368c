using Microsoft.Maui.Controls;

using Syncfusion.Maui.Core;

using System;
using System.Collections.Generic;

namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Person
/// </summary>
public record Person : IEquatable<Person>
{
    private ImageSource? picture;
    private ContentType contentType;
    /// <summary>
    /// Picture and content type are derived once here from the constructor arguments.
    /// </summary>
    public Person(Guid id, string firstName, string lastName, string arabicFirstName, string arabicLastName, byte[] photo, IEnumerable<ExtraData> extraData)
    {
        Id = id;
        FirstName = firstName;
        LastName = lastName;
        ArabicFirstName = arabicFirstName;
        ArabicLastName = arabicLastName;
        Photo = photo;
        ExtraData = extraData;

        picture = Photo.ToImage();
        // A photo that IsNullOrEmpty reports as empty falls back to initials; any other photo is
        // shown as custom image content.
        contentType = Photo.IsNullOrEmpty() ? ContentType.Initials : ContentType.Custom;
    }

    /// <summary>
    /// Person Id
    /// </summary>
    public Guid Id { get; init; }
    /// <summary>
    /// First Name
    /// </summary>
    public string FirstName { get; init; }
    /// <summary>
    /// Last Name
    /// </summary>
    public string LastName { get; init; }
    /// <summary>
    /// Arabic First Name
    /// </summary>
    public string ArabicFirstName { get; init; }
    /// <summary>
    /// Arabic Last Name
    /// </summary>
    public string ArabicLastName { get; init; }
    /// <summary>
    /// Person photo
    /// </summary>
    public byte[] Photo { get; init; }
    public IEnumerable<ExtraData> ExtraData { get; set; }

    /// <summary>
    /// Full name (LastName FirstName): last name first, so "Doe" and "Jane" give "Doe Jane"
    /// </summary>
	public string FullName => LastName + ' ' + FirstName;

    public string ArabicFullName => ArabicLastName + ' ' + ArabicFirstName;

    /// <summary>
    /// Picture Db or initials 
    /// </summary>
    public virtual ImageSource? Picture => picture;
    public ContentType ContentType => contentType;
}
