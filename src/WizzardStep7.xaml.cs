/*
 * Code-behind for the report page: loads the XAML and binds it to a new WizzardStep7VM.
 */
using System.Windows.Controls;
using TestSuite.Devices.MMS.Protokoll2_0;
using TestSuite.Devices.MMS.GeneralCmd;
using System.Drawing.Printing;

namespace LorsaRex
{
    /// <summary>
    /// Interaction logic for WizzardStep7.xaml
    /// </summary>
    public partial class WizzardStep7 : UserControl
    {
        public WizzardStep7()
        {
            InitializeComponent();
            this.DataContext = new WizzardStep7VM();
        }
    }
}
