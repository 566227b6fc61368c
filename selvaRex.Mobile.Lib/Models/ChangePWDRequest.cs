/*
 * Carries the old and new password together as one immutable positional record.
 */
namespace selvaRex.Mobile.Lib.Models;

public record ChangePWDRequest(string OldPwd, string NewPwd);
