using System.Windows.Controls;

namespace Jaltelio.DST.Application.Views
{
    /// <summary>
    /// Interaction logic for ActivityButtonView.xaml
    /// </summary>
    public partial class ActivityButtonView : UserControl
    {
        public ActivityButtonView()
        {
            // InitializeComponent loads the markup; named elements stay null before this call.
            InitializeComponent();
        }
    }
}
