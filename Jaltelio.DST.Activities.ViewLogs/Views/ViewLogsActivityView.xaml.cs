/*
 * Builds the grid's columns in code whenever the view receives a ViewLogsActivityViewModel,
 * because the column set comes from the activity parameters. Each column binds to its property and
 * takes an equal star share of the width.
 */
using System.Windows;
using System.Windows.Controls;
using Jaltelio.DST.Activities.ViewLogs.ViewModels;

namespace Jaltelio.DST.Activities.ViewLogs.Views;

/// <summary>
/// Interaction logic for ViewLogsActivityView.xaml
/// </summary>
public partial class ViewLogsActivityView : UserControl
{
    public ViewLogsActivityView()
    {
        InitializeComponent();

        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
    {
        if (args.NewValue is ViewLogsActivityViewModel viewModel)
        {
            // Clearing first stops columns from an earlier view model from piling up; a data
            // context of any other type leaves the grid unchanged.
            LogEntriesDataGrid.Columns.Clear();

            foreach (var column in viewModel.Columns)
            {
                LogEntriesDataGrid.Columns.Add(new DataGridTextColumn
                {
                    Header = column.Header,
                    Binding = new System.Windows.Data.Binding(column.Property),
                    Width = new DataGridLength(1, DataGridLengthUnitType.Star)
                });
            }
        }
    }
}
