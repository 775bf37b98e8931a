/*
 * Code-behind for the graph activity's WPF user control; its constructor only loads the content
 * defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jaltelio.DST.Activities.Graphs.Views
{
    /// <summary>
    /// Interaction logic for GraphActivityView.xaml
    /// </summary>
    
    public partial class GraphActivityView : UserControl
    {

        #region Public Instance Constructors

        public GraphActivityView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
