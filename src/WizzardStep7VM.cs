/*
 * Final report page. On entry it reads the module's serial number over the protocol port and
 * stamps the current time. If the module does not answer, it switches to the failure step. The
 * page shows a fixed module type, the firmware versions from the resource wrapper, and can print
 * them as a one-page report through the WinForms print dialog and GDI+. Next starts a new run at
 * step 1, and Back, relabelled "Quit application", shuts the application down.
 */
using System;
using System.Windows.Input;
using TestSuite.Devices.MMS.Protokoll2_0;
using TestSuite.Devices.MMS.GeneralCmd;
using LorsaRex.SerialPortLayer;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;

namespace LorsaRex
{
    internal class WizzardStep7VM : AbstractWizzardStepModell
    {
        private String _serNo;
        private String _moduleType;
        private String _updateTime;
        /// <summary>
        /// Created once in the constructor and exposed read-only through PrintResultCmd.
        /// </summary>
        private ICommand _printResultCmd;

        public string SerNo
        {
            get { return _serNo; }
            set { _serNo = value; FirePropertyChanged("SerNo"); }
        }

        public string ModuleType
        {
            get { return _moduleType; }
            set { _moduleType = value; FirePropertyChanged("ModuleType"); }
        }

        /// <summary>
        /// These version strings come from ZENLELIX6300ResourceWrapper.VersionInfo, not from the
        /// device. SerNo is the only value read from the module.
        /// </summary>
        public String SubUCVersion { get { return ZENLELIX6300ResourceWrapper.VersionInfo.VersionSubUC; } }
        public String SafeUCVersion { get { return ZENLELIX6300ResourceWrapper.VersionInfo.VersionSafeUC; } }
        public String SystemVersion { get { return ZENLELIX6300ResourceWrapper.VersionInfo.VersionSystem; } }
        /// <summary>
        /// Has no setter; EnterStep writes the field directly, so no change notification is raised
        /// for it.
        /// </summary>
        public String UpdateTime { get { return _updateTime; } }

        public ICommand PrintResultCmd { get { return _printResultCmd; } }


        public WizzardStep7VM()
        {
            _printResultCmd = new RelayCommand(o =>  PrintResult());
            // A fixed text shown and printed as-is; it is not read from the device.
            ModuleType = "A6370D (DP)";
        }



        private void PrintResult()
        {
            PrintDialog printDialog = new PrintDialog();
            PrintDocument pd = new PrintDocument();
            // Zero margins with OriginAtMargins false keep the drawing coordinates from being
            // shifted by margins.
            pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            pd.OriginAtMargins = false;
            pd.DefaultPageSettings.Landscape = false;
            pd.PrintPage += pd_PrintPage;
            printDialog.Document = pd;
            printDialog.AllowCurrentPage = false;
            printDialog.AllowSelection = false;
            printDialog.AllowSomePages = false;
            // Printing happens only on OK; cancelling the dialog prints nothing.
            if(printDialog.ShowDialog() == DialogResult.OK)
            {
                // The dialog's settings are the document's, so one Print call prints every requested
                // copy.
                pd.Print();
            }
        }

        void pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            // The fonts, brush and pen are created for each page and disposed at its end.
            Font boldFont = new Font("Arial", 20);
            Font font = new Font("Arial", 12);
            SolidBrush drawBrush = new SolidBrush(Color.Black);
            String header1 = "Update Report";
            float y = 50;
            // The layout is designed for a page 800 units wide and scaled to the real width in
            // hundredths of an inch. For example, an 850-wide page gives a factor of 1.0625, so
            // the value column at 350 lands near 372.
            float factor = (float)(e.PageBounds.Width / 800.0);
            e.Graphics.ScaleTransform(factor, factor);

            e.Graphics.DrawString(header1, boldFont, drawBrush, 50, y);
            // Each row moves y down by the measured height of its label plus 5 units, in the
            // scaled coordinates.
            y = y + (e.Graphics.MeasureString(header1, boldFont)).Height + 5;

            String text = "Module type:";
            e.Graphics.DrawString(text, font, drawBrush, 50, y);
            // Labels start at x 50 and values at x 350, which forms two columns.
            e.Graphics.DrawString(ModuleType, font, drawBrush, 350, y);

            y = y + (e.Graphics.MeasureString(text, font)).Height + 5;
            text = "Serial number of the module:";
            e.Graphics.DrawString(text, font, drawBrush, 50, y);
            e.Graphics.DrawString(SerNo, font, drawBrush, 350, y);

            y = y + (e.Graphics.MeasureString(text, font)).Height + 5;
            text = "Installed firmware version:";
            e.Graphics.DrawString(text, font, drawBrush, 50, y);
            e.Graphics.DrawString(SystemVersion, font, drawBrush, 350, y);

            y = y + (e.Graphics.MeasureString(text, font)).Height + 5;
            text = "Safe-µC firmware version:";
            // The two µC rows are indented to x 70 under the firmware-version row.
            e.Graphics.DrawString(text, font, drawBrush, 70, y);
            e.Graphics.DrawString(SafeUCVersion, font, drawBrush, 350, y);

            y = y + (e.Graphics.MeasureString(text, font)).Height + 5;
            text = "Sub-µC firmware version:";
            e.Graphics.DrawString(text, font, drawBrush, 70, y);
            e.Graphics.DrawString(SubUCVersion, font, drawBrush, 350, y);

            y = y + (e.Graphics.MeasureString(text, font)).Height + 5;
            text = "Update time:";
            e.Graphics.DrawString(text, font, drawBrush, 50, y);
            e.Graphics.DrawString(UpdateTime, font, drawBrush, 350, y);

            // The gap is doubled to set the signature block apart from the data rows.
            y = y + ((e.Graphics.MeasureString(text, font)).Height + 5) * 2;
            text = "Executive engineer:";
            e.Graphics.DrawString(text, font, drawBrush, 50, y);
            y = y + (e.Graphics.MeasureString(text, font)).Height + 5;
            Pen black2pt = new Pen(drawBrush, 2);
            // Draws a 300-unit signature line from x 350 to 650, just below the "Executive
            // engineer:" label.
            e.Graphics.DrawLine(black2pt, 350, y, 650, y);
            black2pt.Dispose();
            drawBrush.Dispose();
            font.Dispose();
            boldFont.Dispose();
        }


        protected override ICommand CreateGoNextStepCmd()
        {
            return new RelayCommand(o=>
            {
                Parent.SwitchStep(typeof(WizzardStep1));
            }, o=>
            {
                return true;
            });
        }

        protected override ICommand CreateGoPreStepCmd()
        {
            return new RelayCommand(o =>
            {
                // Back is used as Quit here and ends the whole application.
                System.Windows.Application.Current.Shutdown();
            }, o =>
            {
                return true;
            });
        }

        public override void EnterStep()
        {
            try
            {
                ProtokollPort_2_0 port = null;
                // USB is checked first here, while step 4 checks COM first.
                if (Parent.UseUsb)
                    port = new ProtokollPort_2_0(new FTDISerialPort(Parent.SelectedUsbPort), ProtokollPort_2_0.PortTypeEmun.rs232);
                else if (Parent.UseCom)
                    port = new ProtokollPort_2_0(new StandardSerialPort(Parent.SelectedComPort), ProtokollPort_2_0.PortTypeEmun.rs232);
                // Any exception while building the port or running the query lands in the catch
                // below.
                var response = port.execGroupV1<GetDeviceIdData>(new GetDeviceIdCmd(0, 0));
                SerNo = response.SerialNumber;
            }
            //Wenn das Modul nach dem Firmwareupgrade nicht reagiert, dann gehe zurück zum Anfang
            catch (Exception)
            {
                // After the switch, execution continues and _updateTime is still set.
                Parent.SwitchStep(typeof(WizzardStep5));
            }

            // The en-US culture fixes month/day/year order and the separators, whatever the system
            // culture.
            _updateTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.CreateSpecificCulture("en-US"));
        }


        public override string NextStepBtnName
        {
            get
            {
                // Relabels Next because it restarts the wizard at step 1 for a new module.
                return "Update another card";
            }
        }

        public override string PreStepBtnName
        {
            get
            {
                return "Quit application";
            }
        }

    }
}
