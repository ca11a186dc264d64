/*
 * Code-behind for the success page: loads the XAML and binds it to a new WizzardStep6VM.
 */
using System.Windows.Controls;

namespace LorsaRex
{
    /// <summary>
    /// Interaction logic for WizzardStep6.xaml
    /// </summary>
    public partial class WizzardStep6 : UserControl
    {
        public WizzardStep6()
        {
            InitializeComponent();
            this.DataContext = new WizzardStep6VM();
        }
    }
}
