/*
 * Shows a wizard step with no way forward or back. The view model hides both navigation buttons
 * and gives them commands whose can-execute check is always false. The control binds a new view
 * model when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LorsaRex
{
  class WizzardStepFtdiNotInstalledVM : AbstractWizzardStepModell
  {
    public WizzardStepFtdiNotInstalledVM()
    {
      this.ShowPreStepBtn = false;
      this.ShowNextStepBtn = false;
    }

    protected override ICommand CreateGoNextStepCmd()
    {
      return new RelayCommand((o) =>
      {
      },
      (o) => false);  //never Activated
    }

    protected override ICommand CreateGoPreStepCmd()
    {
      return new RelayCommand((o) =>
      {
      },
      (o) => false);  //never Activated
    }

    public override void EnterStep()
    {

    }
  }

  /// <summary>
  /// Interaction logic for WizzardStepFtdiNotInstalled.xaml
  /// </summary>
  public partial class WizzardStepFtdiNotInstalled : UserControl
  {
    public WizzardStepFtdiNotInstalled()
    {
      InitializeComponent();

      this.DataContext = new WizzardStepFtdiNotInstalledVM();
    }
  }
}
