
/*
 * Holds one subscriber's profile, status, names, photo, extra data, children, features and
 * messaging lists, all settable only when the record is created.
 */
namespace selvaRex.Mobile.Lib.Models;

public record SubInfo
{
  #region Subscriber

  public Profile Profile { get; init; }
  public bool Active { get; init; }
  public int Status { get; init; }
  public string? FirstName { get; init; }
  public string? LastName { get; init; }
  public string? ArabicFirstName { get; init; }
  public string? ArabicLastName { get; init; }

  
  public byte[]? Photo { get; init; }

  /// <summary>
  /// Declared non-nullable but has no initializer, so it stays null unless an object initializer
  /// sets it.
  /// </summary>
  public IEnumerable<ExtraData> ExtraData { get; init; }

  #endregion

  #region Children

  /// <summary>
  /// Unlike the other collections this one is nullable, so callers must check for null before
  /// enumerating it.
  /// </summary>
  public IEnumerable<StudentUser>? Children { get; init; }

  #endregion

  #region Features and Communication

  public IEnumerable<Feature> Features { get; init; }

  public IEnumerable<MessageUser> MessageReceivers { get; init; }

  public IEnumerable<MessageDocumentRequestType> MessageDocumentRequestTypes { get; init; }

  #endregion
}
