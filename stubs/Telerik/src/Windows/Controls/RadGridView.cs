// Stand-in for Telerik UI for WPF (not served here): only the members this program calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A data grid whose cell edits pass through CellValidating before they are committed.
    /// </summary>
    public class RadGridView : DataGrid
    {
        public event EventHandler<GridViewCellValidatingEventArgs> CellValidating;

        /// <summary>
        /// The user may add rows: the DataGrid's CanUserAddRows.
        /// </summary>
        public bool CanUserInsertRows
        {
            get { return CanUserAddRows; }
            set { CanUserAddRows = value; }
        }

        public void ScrollIntoViewAsync(object item, Action<FrameworkElement> scrollFinishedCallback)
        {
            ScrollIntoView(item);
            scrollFinishedCallback?.Invoke(null);
        }

        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit)
            {
                var newValue = (e.EditingElement as TextBox)?.Text;
                var args = new GridViewCellValidatingEventArgs(newValue);
                CellValidating?.Invoke(this, args);
                if (!args.IsValid)
                {
                    e.Cancel = true;
                    e.EditingElement.ToolTip = args.ErrorMessage;
                }
            }
            base.OnCellEditEnding(e);
        }
    }

    /// <summary>
    /// A column of text whose DataMemberBinding is the DataGrid column's Binding.
    /// </summary>
    public class GridViewDataColumn : DataGridTextColumn
    {
        public Binding DataMemberBinding
        {
            get { return (Binding)Binding; }
            set { Binding = value; }
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewCellValidatingEventArgs : EventArgs
    {
        public GridViewCellValidatingEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; }

        public string ErrorMessage { get; set; }

        public bool IsValid { get; set; } = true;
    }
}
