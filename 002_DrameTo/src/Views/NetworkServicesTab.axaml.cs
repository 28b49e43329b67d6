/*
 * Sizes an IP filter data grid to fit its rows and keeps focus off it. The constructor finds the
 * grid, caps its height and subscribes two handlers: every grid property change recomputes Height
 * from the view model's IpFilterItems count, and any focus the grid gains is handed back to the
 * tab.
 */
using System;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.Layout;
using DrameTo.ViewModels;
using BraneTia;


namespace DrameTo.Views
{
    public partial class NetworkServicesTab : UserControl
    {
        private DataGrid ipFilterGrid;

        public NetworkServicesTab()
        {
            InitializeComponent();

			// Obtain filter table control
		    ipFilterGrid = this.Find<DataGrid>("IpFilterDataGrid") ?? throw new InvalidOperationException("IpFilterDataGrid not found.");
            ipFilterGrid.MaxHeight = 800;
		
		
            ipFilterGrid.PropertyChanged+= IpFilterGrid_PropertyChanged;

            // Register events
            ipFilterGrid.GotFocus += IpFilterDataGrid_GotFocus;
        }


        // Handle the auto-focus event of IpFilterDataGrid
        private void IpFilterDataGrid_GotFocus(object? sender, Avalonia.Input.GotFocusEventArgs e)
        {
            if (ipFilterGrid == null) return;

            // Move the focus to the tab itself to avoid TextBox auto-focus
            this.Focus(Avalonia.Input.NavigationMethod.Unspecified);
        }

        private int rowCount;

        private void IpFilterGrid_PropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
        {
            if (DataContext == null) return;
            var observableCollection=((NetworkServicesTabViewModel)DataContext).IpFilterItems;

            rowCount=observableCollection?.Count ?? 0;

            // Example: 3 items give 30*(3+2)-10 = 140; an empty or null collection gives 50;
            // layout limits the result to the MaxHeight of 800.
            ipFilterGrid.Height=30*(rowCount+2)-10;

        }
    }
}
