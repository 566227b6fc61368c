/*
 * Positional record with a Language title plus subtitle and description strings.
 */
namespace selvaRex.Mobile.Lib.Models;

public record MessageNotification(Language Title, string Subtitle, string Description);
