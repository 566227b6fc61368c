/*
 * Adds nothing to AppViewModelBase beyond an empty constructor.
 */
namespace selvaRex.Mobile.Lib.ViewModels;

public partial class UpdateEventPageViewModel : AppViewModelBase
{
    public UpdateEventPageViewModel() { }
}
