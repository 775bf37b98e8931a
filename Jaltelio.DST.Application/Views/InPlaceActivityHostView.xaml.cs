/*
 * Code-behind of the in-place activity host view; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Jaltelio.DST.Application.Views
{
    /// <summary>
    /// Interaction logic for InPlaceActivityHostView.xaml
    /// </summary>
    public partial class InPlaceActivityHostView : UserControl
    {
        public InPlaceActivityHostView()
        {
            InitializeComponent();
        }
    }
}
