/*
 * Telerik RadWindow holding an alert grid, where SelectToNewItem keeps the selection following the
 * newest row.
 */
using Telerik.Windows.Controls;

namespace Thorlabs.QEPAS.CH4.Services
{
	/// <summary>
	/// AlertEventWindow
	/// </summary>
	public partial class AlertEventWindow : RadWindow
	{
		#region method
		/// <summary>
		/// AlertEventWindow constructor
		/// </summary>
		public AlertEventWindow()
		{
			InitializeComponent();
        }

		/// <summary>
		/// Select to new item
		/// </summary>
		public void SelectToNewItem()
		{
			// Jumps to the last row only when nothing is selected or the selection sits one row
			// above it, so a user who picked an older row keeps their place.
			if ( alertEventGrid.SelectedItem == null || alertEventGrid.Items.IndexOf( alertEventGrid.SelectedItem ) == alertEventGrid.Items.Count - 2 )
			{
				alertEventGrid.SelectedItem = alertEventGrid.Items[alertEventGrid.Items.Count - 1];
				alertEventGrid.ScrollIntoViewAsync( alertEventGrid.SelectedItem, null );
			}
		}
		#endregion
	}
}
