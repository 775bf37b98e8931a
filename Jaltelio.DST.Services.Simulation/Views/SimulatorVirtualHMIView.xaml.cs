/*
 * Code-behind for the simulator's virtual HMI view; its constructor only loads the XAML-defined
 * content.
 */
using System.Windows.Controls;
using Jaltelio.DST.Ioc;

namespace Jaltelio.DST.Services.Simulation.Views
{
    /// <summary>
    /// Interaction logic for SimulatorVirtualHMIView.xaml
    /// </summary>
    public partial class SimulatorVirtualHMIView : UserControl
    {
        public SimulatorVirtualHMIView()
        {
            InitializeComponent();
        }
    }
}
