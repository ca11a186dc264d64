/*
 * View model for the step where the user picks the connection type. EnterStep reloads the flags
 * from the shared Parent. The UseUsb and UseOrgApdapter flags decide whether Next is enabled. Next
 * writes only the adapter choice back to Parent and moves on to step 3.
 */
using System.Windows.Input;

namespace LorsaRex
{
    class WizzardStep2VM : AbstractWizzardStepModell
    {
        private bool _useCom;
        private bool _useOrgApdapter;
        /// <summary>
        /// Starts true, so Next is enabled even before EnterStep copies values from Parent.
        /// </summary>
        private bool _useUsb = true;

        protected override ICommand CreateGoNextStepCmd()
        {
            return new RelayCommand(o =>
            {
                // Only UseOrgApdapter is stored here; step 3 writes UseUsb and UseCom to Parent.
                Parent.UseOrgApdapter = UseOrgApdapter;
                Parent.SwitchStep(typeof(WizzardStep3));
            }, o =>
            {
                // UseCom does not count here. With only UseCom set, Next stays disabled.
                return UseOrgApdapter || UseUsb;
            });
        }

        protected override ICommand CreateGoPreStepCmd()
        {
            return new RelayCommand(o =>
            {
                Parent.SwitchStep(typeof(WizzardStep1));
            }, o =>
            {
                return true;
            });
        }

        public bool UseUsb
        {
            get { return _useUsb; }
            set
            {
                _useUsb = value;
                // Makes WPF query the Next predicate again, so the button's enabled state follows
                // the checkbox right away.
                FirePropertyChanged("UseUsb");
                ((RelayCommand)GoNextStep).RaiseCanExecuteChanged();
            }
        }

        public bool UseCom
        {
            get { return _useCom; }
            set{ _useCom = value; FirePropertyChanged("UseCom"); }
        }

        public bool UseOrgApdapter
        {  
            get { return _useOrgApdapter; }
            set
            {
                _useOrgApdapter = value;
                FirePropertyChanged("UseOrgApdapter");
                ((RelayCommand)GoNextStep).RaiseCanExecuteChanged();
            }
        }

        public override void EnterStep()
        {
            // Assigning through the properties, not the fields, raises change notifications and
            // refreshes Next for each value.
            UseOrgApdapter = Parent.UseOrgApdapter;
            UseCom = Parent.UseCom;
            UseUsb = Parent.UseUsb;
        }
    }
}
