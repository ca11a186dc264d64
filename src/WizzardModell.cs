using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace LorsaRex
{
    /// <summary>
    /// Holds what the steps share: the interface and port choice and the step on show. The port
    /// names start null, so step 3 falls back to the first listed port.
    /// </summary>
    public class WizzardModell : INotifyPropertyChanged
    {
        private bool _useOrgApdapter;
        private bool _useCom;
        private bool _useUsb = true;
        private String _selectedComPort;
        private String _selectedUsbPort;
        private UserControl _currentStep;

        public bool UseOrgApdapter
        {
            get { return _useOrgApdapter; }
            set { _useOrgApdapter = value; }
        }

        public bool UseCom
        {
            get { return _useCom; }
            set { _useCom = value; }
        }

        public bool UseUsb
        {
            get { return _useUsb; }
            set { _useUsb = value; }
        }

        public String SelectedComPort
        {
            get { return _selectedComPort; }
            set { _selectedComPort = value; }
        }

        public String SelectedUsbPort
        {
            get { return _selectedUsbPort; }
            set { _selectedUsbPort = value; }
        }

        public UserControl CurrentStep
        {
            get { return _currentStep; }
            set { _currentStep = value; FirePropertyChanged("CurrentStep"); }
        }

        /// <summary>
        /// Creates the step's control, hands its view model this model as Parent, shows the control
        /// and then enters the step. A switch made inside EnterStep therefore stands.
        /// </summary>
        public void SwitchStep(Type stepType)
        {
            UserControl step = (UserControl)Activator.CreateInstance(stepType);
            AbstractWizzardStepModell stepModell = (AbstractWizzardStepModell)step.DataContext;
            stepModell.Parent = this;
            CurrentStep = step;
            stepModell.EnterStep();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void FirePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
