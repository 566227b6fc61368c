/*
 * Record pairing a MAUI AppTheme with a Language value.
 */
using Microsoft.Maui.ApplicationModel;
namespace selvaRex.Mobile.Lib.Models;
public record ThemeModel(AppTheme AppTheme, Language Name);
