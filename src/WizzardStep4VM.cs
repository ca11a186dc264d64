/*
 * Runs the firmware upload on a BackgroundWorker: first the sub-µC update, then the safe-µC
 * update, both over one port built from Parent's choices. Each updater's progress fills half of a
 * single progress bar, and its log messages go to LogOutput through ReportProgress. The outcome is
 * returned in e.Result and turned into State, which gates Next. Next leads to step 6 on Done and
 * to step 5 otherwise, and Back is permanently disabled.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using LorsaRex.SerialPortLayer;
using System.Collections.ObjectModel;
using System.Windows;

namespace LorsaRex
{
    class WizzardStep4VM: AbstractWizzardStepModell
    {


        /// <summary>
        /// Changed only in worker_ProgressChanged, which BackgroundWorker raises on the thread that
        /// called RunWorkerAsync, so the bound collection is not touched from the worker thread.
        /// </summary>
        private ObservableCollection<String> _logOutput = new ObservableCollection<string>();
        private int _progress;
        private BackgroundWorker worker;
        private UploadState _state;

        public UploadState State 
        {
            get { return _state; } 
            // The setter only refreshes the Next command; it raises no property-changed
            // notification for State.
            set { _state = value; ((RelayCommand)GoNextStep).RaiseCanExecuteChanged(); }
        }

        public int Progress { 
            get { return _progress; }
            // Skips the notification when the value repeats, since many reports can carry the same
            // percentage.
            set { if (_progress != value)
            {
                _progress = value; FirePropertyChanged("Progress"); 
            }}
        }

        public ObservableCollection<String> LogOutput { get { return _logOutput; } }

        public WizzardStep4VM()
        {
            ShowNextStepBtn = true;
            ShowPreStepBtn = false;
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.ProgressChanged += worker_ProgressChanged;
        }

        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
           // UserState carries the message and a replace flag. When the flag is set and the log is
           // not empty, the message overwrites the last line, so repeated status updates stay on
           // one line. Otherwise the message is appended.
           Tuple<String, bool> userState = e.UserState as Tuple<String, bool>;
            if(userState != null)
            {
                if (userState.Item2 && LogOutput.Count > 0)
                {
                    LogOutput.RemoveAt(LogOutput.Count - 1);
                    LogOutput.Add(userState.Item1);
                }
                else
                {
                    LogOutput.Add(userState.Item1);
                }
            }
            Progress = e.ProgressPercentage;

        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // DoWork catches every exception and places it in Result, so failures arrive here and
            // not through e.Error. A null Result means both updates finished.
            Exception error = e.Result as Exception;
            if(error == null)
            State = UploadState.Done;
            else
            {
                State = UploadState.Failed;
                // Runs on the UI thread after State has become Failed, so the error box appears
                // while Next is already enabled.
                System.Windows.MessageBox.Show(error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ISerialPortLayer port = null;
                // COM is checked first, so if both flags are set the standard serial port is used.
                if (Parent.UseCom)
                    port = new StandardSerialPort(Parent.SelectedComPort);
                else if (Parent.UseUsb)
                    port = new FTDISerialPort(Parent.SelectedUsbPort);

                ZENLELIX6300SubUCUpdater subUcUpdater = new ZENLELIX6300SubUCUpdater(port);
                subUcUpdater.OnLog += (msg, pro, update) =>
                {
                    // Integer halving maps the first update to 0–50: pro 37 reports 18, and pro
                    // 100 reports 50.
                    worker.ReportProgress(pro / 2, Tuple.Create(msg, update));
                };
                subUcUpdater.Update(ZENLELIX6300ResourceWrapper.SubUCFirmware);
                // Fixed 500 ms pause before the second updater uses the same port.
                System.Threading.Thread.Sleep(500);
                ZENLELIX6300SafeUCUpdater safeUcUpdater = new ZENLELIX6300SafeUCUpdater(port);
                safeUcUpdater.OnLog += (msg, pro, update) =>
                {
                    // Offsetting by 50 maps the second update to 50–100: pro 37 reports 68.
                    worker.ReportProgress(pro / 2 + 50, Tuple.Create(msg, update));
                };
                safeUcUpdater.Update(ZENLELIX6300ResourceWrapper.SafeUCFirmware);
                System.Threading.Thread.Sleep(2000);
                e.Result = null;
            }
            catch(Exception ex)
            {
                // An exception from either update ends the run, and the safe-µC update is skipped
                // if the sub-µC one throws.
                e.Result = ex;
            }
        }

        protected override ICommand CreateGoNextStepCmd()
        {
            return new RelayCommand(DoGoNextStep, CanGoNextStep);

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


        private void DoGoNextStep(Object obj)
        {
            // Any state other than Done, including Failed, leads to step 5.
            if(_state == UploadState.Done)
                Parent.SwitchStep(typeof(WizzardStep6));
            else
                Parent.SwitchStep(typeof(WizzardStep5));
        }
        private bool CanGoNextStep(Object obj)
        {
            // While the state is Uploading, Next stays disabled.
            return _state == UploadState.Done || _state == UploadState.Failed;
        }
        public override void EnterStep()
        {
            // Writing the field skips the setter's CanExecuteChanged. RunWorkerAsync throws
            // InvalidOperationException if the worker is still busy from an earlier entry.
            _state = UploadState.Uploading;
            worker.RunWorkerAsync();
        }
    }
}
