/*
 * Code-behind that fills the view with content built from a product layout container whenever its
 * DataContext becomes a non-null view model. PerformLayout picks one of three named panels by the
 * container's flow and sets its direction and orientation. It then adds an activity host, an
 * activity button, or one ContentControl per child view model. For distributed flow it also builds
 * grid columns or rows sized from each child, with optional spacing tracks between children,
 * placed in reverse when the flow is reversed.
 */
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using Jaltelio.DST.Application.ViewModels;
using Jaltelio.DST.Framework;

namespace Jaltelio.DST.Application.Views
{
    /// <summary>
    /// Interaction logic for ProductLayoutContainerView.xaml
    /// </summary>
    public partial class ProductLayoutContainerView : UserControl
    {
        public ProductLayoutContainerView()
        {
            // Setting DataContext to null skips layout; any other value goes through the ViewModel
            // cast.
            this.DataContextChanged += (sender, e) =>
            {
                if (ViewModel != null)
                {
                    PerformLayout();
                    return;
                }
            };

            InitializeComponent();
        }

        /// <summary>
        /// A DataContext of another type makes this cast throw.
        /// </summary>
        public ProductLayoutContainerViewModel ViewModel => (ProductLayoutContainerViewModel)this.DataContext;

        public IProductLayoutContainer LayoutContainer => ViewModel?.Model;

        private async void PerformLayout()
        {
            Panel container = null;

            // An unrecognised flow returns before anything is added.
            switch (LayoutContainer.Flow)
            {
                case ProductLayoutFlow.Distributed:
                    container = grid;
                    break;
                case ProductLayoutFlow.Stacked:
                    {
                        container = stackPanel;

                        // Reversed flow is shown as right-to-left.
                        stackPanel.FlowDirection = LayoutContainer.IsFlowReversed ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                        stackPanel.Orientation = LayoutContainer.Orientation == ProductLayoutOrientation.Horizontal
                            ? System.Windows.Controls.Orientation.Horizontal
                            : System.Windows.Controls.Orientation.Vertical;

                        // Fill all available space.
                        if (LayoutContainer.IsFlowReversed)
                        {
                            // Docks the stack to the edge its flow starts from, so a reversed
                            // horizontal stack hugs the right edge.
                            stackPanel.SetValue(DockPanel.DockProperty, stackPanel.Orientation == System.Windows.Controls.Orientation.Horizontal
                                ? System.Windows.Controls.Dock.Right
                                : System.Windows.Controls.Dock.Bottom);
                        }
                        else
                        {
                            stackPanel.SetValue(DockPanel.DockProperty, stackPanel.Orientation == System.Windows.Controls.Orientation.Horizontal
                                ? System.Windows.Controls.Dock.Left
                                : System.Windows.Controls.Dock.Top);
                        }

                        break;
                    }
                case ProductLayoutFlow.Wrapped:
                    container = wrapPanel;
                    wrapPanel.FlowDirection = LayoutContainer.IsFlowReversed ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                    wrapPanel.Orientation = LayoutContainer.Orientation == ProductLayoutOrientation.Horizontal
                        ? System.Windows.Controls.Orientation.Horizontal : System.Windows.Controls.Orientation.Vertical;
                    break;
                default:
                    return;
            }

            // An activity view model takes precedence over an activity usage, and either one
            // replaces the child list entirely.
            if (ViewModel.ActivityViewModel != null)
            {
                container.Children.Add(new InPlaceActivityHostView
                {
                    DataContext = ViewModel.ActivityViewModel
                });
            }
            else if (ViewModel.ActivityUsageViewModel != null)
            {
                container.Children.Add(new ActivityButtonView
                {
                    DataContext = ViewModel.ActivityUsageViewModel
                });
            }
            else
            {
                int col = 0;
                int spacingCount = 0;
                int max = ViewModel.ChildContainersViewModels.Count();
                // Counts grid tracks: with spacing, 3 children need 5 tracks, child, gap, child,
                // gap, child.
                int total = ViewModel.Model.Spacing != null ? 2 * max - 1 : max;

                foreach (var child in ViewModel.ChildContainersViewModels)
                {
                    var content = new ContentControl
                    {
                        Content = child
                    };

                    if (LayoutContainer.Flow == ProductLayoutFlow.Distributed)
                    {
                        // With 3 children and spacing, total is 5; the children land on tracks 0,
                        // 2 and 4, or on 4, 2 and 0 when reversed, because each earlier gap raises
                        // spacingCount.
                        var childFieldColumn = LayoutContainer.IsFlowReversed ? total - col - spacingCount - 1 : col + spacingCount;

                        if (LayoutContainer.Orientation == ProductLayoutOrientation.Horizontal)
                        {
                            // Reversed flow inserts at index 0, so the first child's column ends
                            // up last, matching the index computed above.
                            grid.ColumnDefinitions.Insert(LayoutContainer.IsFlowReversed ? 0 : grid.ColumnDefinitions.Count, new ColumnDefinition
                            {
                                Width = (GridLength)new GridLengthConverter().ConvertFrom(child.Model.Size)
                            });

                            content.SetValue(Grid.ColumnProperty, childFieldColumn);

                            // A gap is added only between children, never after the last one.
                            if (col != ViewModel.ChildContainersViewModels.Count() - 1)
                            {
                                if (ViewModel.Model.Spacing != null)
                                {
                                    grid.ColumnDefinitions.Insert(LayoutContainer.IsFlowReversed ? 0 : grid.ColumnDefinitions.Count, new ColumnDefinition
                                    {
                                        Width = (GridLength)new GridLengthConverter().ConvertFrom(ViewModel.Model.Spacing.Value)
                                    });
                                    spacingCount++;
                                }
                            }
                        }
                        else
                        {
                            grid.RowDefinitions.Insert(LayoutContainer.IsFlowReversed ? 0 : grid.RowDefinitions.Count, new RowDefinition
                            {
                                Height = (GridLength)new GridLengthConverter().ConvertFrom(child.Model.Size)
                            });

                            // The same computed index serves as the row in vertical orientation.
                            content.SetValue(Grid.RowProperty, childFieldColumn);

                            if (col != ViewModel.ChildContainersViewModels.Count() - 1)
                            {
                                if (ViewModel.Model.Spacing != null)
                                {
                                    grid.RowDefinitions.Insert(LayoutContainer.IsFlowReversed ? 0 : grid.RowDefinitions.Count, new RowDefinition
                                    {
                                        Height = (GridLength)new GridLengthConverter().ConvertFrom(ViewModel.Model.Spacing.Value)
                                    });
                                    spacingCount++;
                                }
                            }
                        }

                        // col only advances for distributed flow, which is the only case that
                        // needs grid positions.
                        col++;
                    }

                    // Stacked and wrapped panels simply receive children in list order.
                    container.Children.Add(content);
                }
            }
        }
    }
}
