/*
 * Flat set of application switches with no logic of its own: each property reads or writes a field
 * or auto-property, and a new instance starts from the field initializers.
 */
using Galviren.Classes.Device;
using Galviren.Classes.Device.CashPrinter;
using Galviren.Classes.Device.EET;
using Galviren.Classes.Device.FiskalPRO;
using Galviren.Classes.Device.PayTermEcr;
using Galviren.Classes.Device.ServerService;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using Galviren.Classes.Device.Display;
using Galviren.Classes.Device.Pegas;
using Galviren.Classes.Device.Elfp;
using Galviren.Core;

namespace Galviren.Classes.Config
{
    [ComVisible(false)]
    public class ConfigEmbedded
    {
        #region Variables
        /// <summary>
        /// Four backing fields start true: this one, automaticPortControl, allowUserFunctions and
        /// keepSerialPortOpen; the other flags start false.
        /// </summary>
        bool tryIcon = true;
        private bool balloonEnabled;
        private bool automaticPortControl = true;
        private bool allowReports;
        private bool allowUserFunctions = true;
        private bool allowChangeAppDataFolder;
        private bool keepSerialPortOpen = true;


        public bool TryIcon
        {
            get { return tryIcon; }
            set { tryIcon = value; }
        }
        public bool BalloonEnabled
        {
            get { return balloonEnabled; }
            set { balloonEnabled = value; }
        }

        public bool AutomaticPortControl
        {
            get { return automaticPortControl; }
            set { automaticPortControl = value; }
        }
        public bool AllowReports
        {
            get { return allowReports; }
            set { allowReports = value; }
        }

        public bool AllowUserFunctions
        {
            get { return allowUserFunctions; }
            set { allowUserFunctions = value; }
        }

        public bool AllowChangeAppDataFolder { get => false; set => allowChangeAppDataFolder = value; }
        /// <summary>
        /// Null until assigned; nothing here checks that the path exists.
        /// </summary>
        public string AppDataFolderPath { get; set; }
        public bool KeepSerialPortOpen { get => keepSerialPortOpen; set => keepSerialPortOpen = value; }

        /// <summary>
        /// The auto-properties from here on start false, and the nullable wait time starts null.
        /// </summary>
        public bool LogTemp { get; set; }

        public bool LogBills { get; set; }

        public bool LogAllCommands { get; set; }

        public bool PrintCopyLastBillAuto { get; set; }

        public bool OpenDrawerBeforeSale { get; set; }

        /// <summary>
        /// Null, unlike 0, means no value was given.
        /// </summary>
        public int? DefaultPerTaskMaxWaitingMillisecons { get; set; }
        #endregion
    }
}
