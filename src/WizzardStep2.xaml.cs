/*
 * Code-behind for the connection-type page: loads the XAML and binds it to a new WizzardStep2VM.
 */
using System.Windows.Controls;

namespace LorsaRex
{
    /// <summary>
    /// Interaction logic for WizzardStep2.xaml
    /// </summary>
    public partial class WizzardStep2 : UserControl
    {


        public WizzardStep2()
        {
            InitializeComponent();
            DataContext = new WizzardStep2VM();
        }
    }
}
