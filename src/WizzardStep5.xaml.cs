/*
 * Code-behind for the failure page: loads the XAML and binds it to a new WizzardStep5VM.
 */
using System.Windows.Controls;

namespace LorsaRex
{
    /// <summary>
    /// Interaction logic for WizzardStep5.xaml
    /// </summary>
    public partial class WizzardStep5 : UserControl
    {
        public WizzardStep5()
        {
            InitializeComponent();
            this.DataContext = new WizzardStep5VM();
        }
    }
}
