/*
 * Success page model: Back is hidden and disabled, and Next always leads on to the report in step
 * 7.
 */
using System.Windows.Input;

namespace LorsaRex
{
    class WizzardStep6VM:AbstractWizzardStepModell
    {
        public WizzardStep6VM()
        {
            ShowPreStepBtn = false;
        }

        protected override ICommand CreateGoNextStepCmd()
        {
            return new RelayCommand(o =>
            {
                Parent.SwitchStep(typeof(WizzardStep7));
            }, o =>
            {
                return true;
            });
        }

        protected override ICommand CreateGoPreStepCmd()
        {
            return new RelayCommand(o =>
            {
            }, o =>
            {
                return false;
            });
        }

        public override void EnterStep()
        {
            
        }
    }
}
