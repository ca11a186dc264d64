/*
 * Code-behind for the port-selection page: loads the XAML and binds it to a new WizzardStep3VM.
 */
using System.Windows.Controls;
using LorsaRex.SerialPortLayer;

namespace LorsaRex
{
    /// <summary>
    /// Interaction logic for WizzardStep3.xaml
    /// </summary>
    public partial class WizzardStep3 : UserControl
    {
        public WizzardStep3()
        {
            InitializeComponent();
            this.DataContext = new WizzardStep3VM();
        }
    }
}
