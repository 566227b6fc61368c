namespace selvaRex.Mobile.Lib.Views;

using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Input;

using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Models.Exceptions;
using selvaRex.Mobile.Lib.Services;
using selvaRex.Mobile.Lib.ViewModels;

#region Settings Page

[global::Microsoft.Maui.Controls.Xaml.XamlFilePath("Views\\SettingsPage.xaml")]
public partial class SettingsPage : global::Microsoft.Maui.Controls.ContentPage
{
}
#endregion
