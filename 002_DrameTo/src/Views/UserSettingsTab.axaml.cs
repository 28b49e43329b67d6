/*
 * Sizes the users grid in a settings tab to its user count: the constructor finds the grid once
 * and caps it at 800 pixels, and every grid property change recomputes its height from the view
 * model's user list.
 */
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.Controls.Converters;
using Avalonia;
using Avalonia.Layout;
using BraneTia;
using BeldaVo;
using DrameTo.ViewModels;
using System;

namespace DrameTo.Views;

public partial class UserSettingsTab : UserControl
{
    private DataGrid? usersGrid;
    private int rowCount;

    public UserSettingsTab()
    {
        InitializeComponent();

        // Throws at construction if the grid is absent.
        usersGrid = this.Find<DataGrid>("UsersDataGrid") ?? throw new InvalidOperationException("UsersDataGrid not found.");
        usersGrid.MaxHeight = 800;
        usersGrid.LoadingRow += UsersGrid_LoadingRow;
        usersGrid.PropertyChanged += UsersGrid_PropertyChanged;
    }

    private void UsersGrid_PropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        if (DataContext == null)
        {
            return;
        }
        // A missing settings object or list counts as zero users.
        var userList = ((UserSettingsTabViewModel)DataContext).UserPrivilegeSettings?.UserList;
        rowCount = userList?.Count ?? 0;
        // Reserves two rows plus 10 pixels beyond the users: 5 users give 30 * 7 + 10 = 220, and
        // none gives 70.
        usersGrid.Height = (30 * (rowCount + 2)) + 10;
    }

    private void UsersGrid_LoadingRow(object? sender, Avalonia.Controls.DataGridRowEventArgs e)
    {
    }
}
