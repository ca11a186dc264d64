using System.Windows.Input;

namespace LorsaRex
{
    /// <summary>
    /// The wizard's first page. Next goes to step 2. Back is hidden and never runs.
    /// </summary>
    class WizzardStep1VM : AbstractWizzardStepModell
    {
        public WizzardStep1VM()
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
