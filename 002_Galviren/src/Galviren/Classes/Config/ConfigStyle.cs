/*
 * Stores window sizes and positions plus one string in an XML file under the temp folder. Load and
 * Save without arguments both go through the static ConfigFileFullName. That path is rebuilt on
 * every read from ConfigFileRawName, GlobalGalviren.Embedded and Country.CodeForPaths, so changing
 * any of them moves the file used by later calls.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Galviren.Core;
using Tools.Xml.Serialization;

namespace Galviren.Classes.Config
{
    [ComVisible(false)]
    public class ConfigStyle
    {
        #region Variables

        private static string configFileRawName = "POSManagerStyle.xml";

        /// <summary>
        /// Null means no stored value for that window.
        /// </summary>
        private Size? frontSize;
        private Point? frontLocation;
        private Size? configFormSize;
        private Point? configFormLocation;

        private Size? logsSize;
        private Point? logsLocation;

        #endregion

        #region Properties

        public static string ConfigFileRawName { get => configFileRawName; set => configFileRawName = value; }

        public static string ConfigFileFullName
        {
            get
            {
                // Example: with Embedded true and CodeForPaths X, this gives
                // <temp>\POSManagerX\ClientPOSManagerStyle.xml; the Client or Server prefix is
                // joined directly onto the raw name.
                return Path.Combine(Path.GetTempPath(), string.Format("POSManager{2}\\{1}{0}", ConfigFileRawName, GlobalGalviren.Embedded ? "Client" : "Server", Country.CodeForPaths));
            }
        }

        #endregion
        #region Methods


        /// <summary>
        /// Load Config Form XML
        /// </summary>
        public static ConfigStyle Load(string filePath)
        {
            // Any exception is swallowed, and a null result is treated the same way, so this never
            // returns null; callers then get an instance whose sizes and locations are all null.
            try
            {
                object o = Serialization.Deserialize(filePath, typeof(ConfigStyle));
                if (o == null)
                {
                    return new ConfigStyle();
                }
                else
                {
                    return (ConfigStyle)o;
                }

            }
            catch (Exception exc)
            {

                return new ConfigStyle();
            }
        }

        public static ConfigStyle Load()
        {
            return Load(ConfigFileFullName);
        }

        public void Save(string filePath)
        {
            FileInfo fi = new FileInfo(filePath);
            // Creates the folder first so the first save works when the POSManager folder does not
            // exist yet; serialization or write errors still propagate, unlike in Load.
            if (!fi.Directory.Exists)
            {
                fi.Directory.Create();
            }

            var xmlDoc = Serialization.Serialize(this, typeof(ConfigStyle));
            xmlDoc.Save(filePath);
        }

        #endregion
        #region Methods

        public void Save()
        {
            Save(ConfigFileFullName);
        }

        #endregion

        public Size? FrontSize { get => frontSize; set => frontSize = value; }
        public Point? FrontLocation { get => frontLocation; set => frontLocation = value; }
        public Size? ConfigFromSize { get => configFormSize; set => configFormSize = value; }
        public Point? ConfigFromLocation { get => configFormLocation; set => configFormLocation = value; }
        public Size? LogsSize { get => logsSize; set => logsSize = value; }
        public Point? LogsLocation { get => logsLocation; set => logsLocation = value; }

        public string KelpDBGuid { get; set; }
    }
}
