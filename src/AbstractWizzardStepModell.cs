/*
 * Base class for one wizard step's view model. Subclasses supply the forward and back commands and
 * an EnterStep action. This class creates each command on first access and raises PropertyChanged
 * so bound views can show or hide the two navigation buttons.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace LorsaRex
{
    public abstract class AbstractWizzardStepModell : INotifyPropertyChanged
    {
        private bool _showPreStepBtn = true;
        private bool _showNextStepBtn = true;

        /// <summary>
        /// This class never reads the owning wizard; it stays null until a caller assigns Parent.
        /// </summary>
        private WizzardModell _parent;
        private ICommand _goNextStep;
        private ICommand _goPreStep;
        
		#region CONSTRUCTOR

		protected AbstractWizzardStepModell() 
		{
        }

        #endregion

        #region ABSTRACT METHODES

        protected abstract ICommand CreateGoNextStepCmd();
        protected abstract ICommand CreateGoPreStepCmd();

        public abstract void EnterStep();

        #endregion

        #region PUBLIC PROPERTIES

        public WizzardModell Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public ICommand GoNextStep
        {
            get
            {
                // The factory runs once and its command is reused, unless it returns null, in
                // which case the next access calls it again.
                if (_goNextStep == null)
                {
                    _goNextStep = CreateGoNextStepCmd();                    
                }
                return _goNextStep;
            }
        }

        public ICommand GoPreStep
        {
            get
            {
                if (_goPreStep == null)
                {
                    _goPreStep = CreateGoPreStepCmd();
                }
                return _goPreStep;
            }
        }

        public bool ShowPreStepBtn
        {
            get { return _showPreStepBtn; }
            // The event fires on every set, even when the value is unchanged.
            set { _showPreStepBtn = value; FirePropertyChanged("ShowPreStepBtn"); }
        }

        public bool ShowNextStepBtn
        {
            get { return _showNextStepBtn; }
            set { _showNextStepBtn = value; FirePropertyChanged("ShowNextStepBtn"); }
        }

        public virtual string PreStepBtnName 
        {
            // Subclasses can override this to relabel the button.
            get { return "Previous Step"; }
        }

        public virtual string NextStepBtnName 
        {
            get { return "Next Step"; }
        }

        #endregion

        #region OBSERVER PATTERN

        public event PropertyChangedEventHandler PropertyChanged;
        protected void FirePropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so invoking it without this check would
            // throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
