using System;
using System.Windows;
using LorsaRex.SerialPortLayer;

namespace LorsaRex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private WizzardModell _modell = new WizzardModell();

        /// <summary>
        /// The wizard starts at step 1, or at the FTDI page when the D2XX driver can't be loaded.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            this.DataContext = _modell;

            Type firstStep = typeof(WizzardStep1);
            try
            {
                FTDISerialPort.ListAllPorts();
            }
            catch (DllNotFoundException)
            {
                firstStep = typeof(WizzardStepFtdiNotInstalled);
            }
            _modell.SwitchStep(firstStep);
        }
    }
}
