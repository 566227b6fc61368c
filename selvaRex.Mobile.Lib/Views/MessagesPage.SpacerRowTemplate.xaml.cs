/*
 * Supplies an empty, transparent Grid that requests a height of 56 units, for use as blank
 * spacing.
 */
namespace selvaRex.Mobile.Lib.Views;

using global::Microsoft.Maui.Controls;

public partial class MessagesPage
{
	private sealed class RowTemplate
	{
		/// <summary>
		/// Each call builds a new Grid, so no two callers share one instance.
		/// </summary>
		internal object LoadDataTemplate()
		{
			var grid = new global::Microsoft.Maui.Controls.Grid();
			grid.HeightRequest = 56;
			grid.Background = global::Microsoft.Maui.Controls.Brush.Transparent;

			return grid;
		}
	}
}
