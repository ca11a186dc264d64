/*
 * Failure page model: Back is hidden and never executable, and Next returns to step 2 so the user
 * can choose the connection again and retry.
 */
using System.Windows.Input;

namespace LorsaRex
{
    class WizzardStep5VM:AbstractWizzardStepModell
    {

        public WizzardStep5VM()
        {
            ShowPreStepBtn = false;
        }

        protected override ICommand CreateGoNextStepCmd()
        {
            return new RelayCommand(o =>
            {
                Parent.SwitchStep(typeof(WizzardStep2));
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
