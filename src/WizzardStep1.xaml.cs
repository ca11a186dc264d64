/*
 * Creates the first page's control and its view model, which SwitchStep reads from DataContext
 * straight after construction.
 */
using System.Windows.Controls;

namespace LorsaRex
{
    /// <summary>
    /// Interaction logic for WizzardStep1.xaml
    /// </summary>
    public partial class WizzardStep1 : UserControl
    {
        public WizzardStep1()
        {
            InitializeComponent();
            this.DataContext = new WizzardStep1VM();
        }
    }
}
