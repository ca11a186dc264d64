/*
 * Code-behind for the upload page: loads the XAML and binds it to a new WizzardStep4VM, whose
 * EnterStep starts the upload.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorsaRex
{
    /// <summary>
    /// Interaction logic for WizzardStep4.xaml
    /// </summary>
    public partial class WizzardStep4 : UserControl
    {

        public WizzardStep4()
        {
            InitializeComponent();
            this.DataContext = new WizzardStep4VM();
        }


        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
