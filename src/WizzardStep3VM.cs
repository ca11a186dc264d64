/*
 * View model for choosing the concrete port. It offers system COM port names and FTDI port names,
 * and enables Next only when the selected connection kind has a non-empty port. On entry it
 * restores the flags and selections from Parent. Next stores all four values in Parent, where step
 * 4 reads them to open the port, and its button reads "Start Update Progress".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LorsaRex.SerialPortLayer;
using TestSuite.Devices;
using System.IO.Ports;

namespace LorsaRex
{
    class WizzardStep3VM : AbstractWizzardStepModell
    {
        /// <summary>
        /// Empty strings count as no selection, so the Next predicate stays false until a port is
        /// chosen.
        /// </summary>
        private String _selectedComPort  = "";
        private String _selectedUsbPort = "";

        private bool _useUsb;
        private bool _useCom;

        protected override ICommand CreateGoNextStepCmd()
        {
            return new RelayCommand(o =>
            {
                Parent.SelectedComPort = SelectedComPort;
                Parent.SelectedUsbPort = SelectedUsbPort;
                Parent.UseCom = UseCom;
                Parent.UseUsb = UseUsb;
                Parent.SwitchStep(typeof(WizzardStep4));

            },
                o=>
                {
                    // For example, UseCom true with SelectedComPort "COM3" enables Next. UseUsb
                    // true with an empty USB port and UseCom false leaves it disabled.
                    return (UseCom && !String.IsNullOrEmpty(_selectedComPort)) ||
                        (UseUsb && !String.IsNullOrEmpty(_selectedUsbPort));
                });
        }

        protected override ICommand CreateGoPreStepCmd()
        {
            return new RelayCommand(o =>
            {
                Parent.SwitchStep(typeof(WizzardStep2));
            }, o =>
            {
                return true;
            });
        }

        public List<String> ComPortNames
        {
            get
            {
                // Every binding read asks the system again, so the list reflects the ports present
                // at that moment.
                return StandardSerialPort.ListAllPorts();
            }

        }

        public List<String> UsbPortNames
        {
            get
            {
                return FTDISerialPort.ListAllPorts();
            }

        }

        public String SelectedComPort
        {
            get { return _selectedComPort; }
            set 
            { 
                _selectedComPort = value;
                FirePropertyChanged("SelectedComPort");
                ((RelayCommand)GoNextStep).RaiseCanExecuteChanged();
            }

        }

        public String SelectedUsbPort
        {
            get { return _selectedUsbPort; }
            set
            {
                _selectedUsbPort = value;
                FirePropertyChanged("SelectedUsbPort");
                ((RelayCommand)GoNextStep).RaiseCanExecuteChanged();
            }
        }

        public bool UseUsb
        {
            get { return _useUsb; }
            set { _useUsb = value; FirePropertyChanged("UseUsb"); }
        }

        public bool UseCom
        {
            get { return _useCom; }
            set { _useCom = value; FirePropertyChanged("UseCom"); }
        }

        public override void EnterStep()
        {
            UseCom = Parent.UseCom;
            UseUsb = Parent.UseUsb;
            // The ?? falls back only when Parent holds null, for example on the first visit.
            // FirstOrDefault yields null when no port exists, and IsNullOrEmpty then keeps Next
            // disabled.
            SelectedComPort = Parent.SelectedComPort ?? ComPortNames.FirstOrDefault();
            SelectedUsbPort = Parent.SelectedUsbPort ?? UsbPortNames.FirstOrDefault();
        }

        public override string NextStepBtnName
        {
            get
            {
                return "Start Update Progress";
            }
        }
    }   
}
