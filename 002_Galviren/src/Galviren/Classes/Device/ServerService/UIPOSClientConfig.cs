/*
 * Shows a POSClientConfig in a property grid for editing and lets the user test the connection it
 * describes. LoadPage puts the object into the grid, SavePage hands it back, and the test button
 * reads it from the grid. The test path depends on ClientType. For a WCF server it asks a
 * POSClient for the server state and reports the version, device type and device readiness. For a
 * cloud server it builds a messaging hub, waits up to ten seconds for it to connect, and reports
 * its registration state. Errors appear in error boxes or go to the global exception handler.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using Tools;
using Tools.Windows.Forms;
using Tools.ComponentModel.Design;
using System.Net.Sockets;
using Galviren.Classes.ProcessingData;

namespace Galviren.Classes.Device.ServerService
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UIPOSClientConfig : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnTest;
        private System.Windows.Forms.ToolTip toolTip1;
        private global::Tools.Windows.Forms.PropertyGrid prgProperties;

        public UIPOSClientConfig()
        {
            // InitializeComponent must run first because it creates btnTest and toolTip1. The
            // resource texts then replace the designer's fixed caption and tooltip.
            InitializeComponent();
            btnTest.Text = Properties.Resources.UIPOSClientConfig_TestComm;
            toolTip1.SetToolTip(btnTest, Properties.Resources.UIPOSClientConfig_TestCommDesc);
            
        }

        /// <summary>
        /// A null config is replaced by a new default one, so the grid always holds an object. The
        /// provider registered for the config's type lets nested properties expand. The config is
        /// given the grid and refreshed before it is selected, so the grid shows the refreshed
        /// attributes.
        /// </summary>
        public void LoadPage(POSClientConfig config)
        {
            if(config == null) config = new POSClientConfig(); 
            TypeDescriptor.AddProvider(new ExpandablePropertiesTypeDescriptionProvider(config.GetType()),
                   config.GetType());
            if(config != null) ((IDynamicAttributeManager)config).PropertyGrid = this.prgProperties;
            if (config != null) ((IDynamicAttributeManager)config).Refresh();
            this.prgProperties.SelectedObject = config;
        }

        /// <summary>
        /// Returns whatever object the grid holds, cast to POSClientConfig, so a value of any other
        /// type comes back as null. The grid edits that object in place, so it carries the user's
        /// changes.
        /// </summary>
        public POSClientConfig SavePage(POSClientConfig config)
        {
            return this.prgProperties.SelectedObject as POSClientConfig;
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            // The config is read back from the grid, so LoadPage must have been called before the
            // button is used.
            POSClientConfig config = this.prgProperties.SelectedObject as POSClientConfig;
            switch (config.ClientType)
            {
                case POSClientType.WCFServer:
                    TestWcf(config);
                    break;
                case POSClientType.MirovikServer:
                    TestCloud(config);
                    break;
                case POSClientType.PomServer:
                    break;
                default:
                    GlobalGalviren.GalvirenMsg.ShowErrorBox(this, Properties.Resources.UIPOSClientConfig_ServerTypeNotSet);
                    break;
            }
        }

        private void TestWcf(POSClientConfig config)
        {
            try
            {
                ServerState state = null;
                // The client is disposed in finally, so it is released even when TestServer
                // throws. Its result is checked only after that.
                POSClient client = POSClient.GetNewClient(true, config, new OutputDevice(new Config.ConfigDevice()), null);
                try
                {
                    state = client.TestServer(null);
                }
                finally
                {
                    client.Dispose();
                }
                
                // A missing server state or device state becomes a MessageException. The catch
                // below shows its text in an error box.
                if (state == null)
                    throw new MessageException(Properties.Resources.UIPOSClientConfig_TestFailed);
                DeviceState4 deviceState = state.GetDeviceState4();
                if (deviceState == null)
                    throw new MessageException(Properties.Resources.UIPOSClientConfig_TestFailed);

                // The device line shows the OK text when the device is ready to sale, and the
                // device's EventText otherwise.
                String deviceDescription = string.Format(Properties.Resources.UIPOSClientConfig_DeviceState + ": {0}", deviceState.DeviceReadyToSale ? Properties.Resources.MSS_DeviceStateOk : deviceState.EventText);
                String testMessage = string.Format(Properties.Resources.UIPOSClientConfig_TestMessageWithDevice,
                    state.ServerVersion, state.DeviceType.GetDescription(), deviceDescription);
                GlobalGalviren.GalvirenMsg.ShowInfoBox(this, testMessage);
            }
            catch (Exception ex)
            {
                GlobalGalviren.GalvirenMsg.ShowErrorBox(this, ex.Message);
            }
        }

        private void TestCloud(POSClientConfig config)
        {
            try
            {
                MessagingServerHub hub = this.CreateHub(config);
                // msg keeps this plain success text if the hub's state matches none of the cases
                // below.
                String msg = Properties.Resources.UIPOSClientConfig_TestOk;
                switch (hub.POSServerState)
                {
                    case ClientState.None:
                        msg = String.Format(Properties.Resources.UIPOSClientConfig_TestOkRegNone, hub.POSServerDestinationGroup);
                        break;
                    case ClientState.NotFound:
                        msg = String.Format(Properties.Resources.UIPOSClientConfig_TestOkRegNotFound, hub.POSServerDestinationGroup);
                        break;
                    case ClientState.Online:
                        msg = String.Format(Properties.Resources.UIPOSClientConfig_TestOkRegOnline, hub.POSServerDestinationGroup);
                        break;
                    case ClientState.Offline:
                        msg = String.Format(Properties.Resources.UIPOSClientConfig_TestOkRegOffline, hub.POSServerDestinationGroup);
                        break;
                    case ClientState.Deaktive:
                        msg = String.Format(Properties.Resources.UIPOSClientConfig_TestOkRegDeaktive, hub.POSServerDestinationGroup);
                        break;
                    case ClientState.Block:
                        msg = String.Format(Properties.Resources.UIPOSClientConfig_TestOkRegBlock, hub.POSServerDestinationGroup);
                        break;
                }
                GlobalGalviren.GalvirenMsg.ShowInfoBox(msg);

            }
            catch (Exception ex)
            {
                // Failures here go to the global handler, unlike TestWcf, which shows its own
                // error box.
                GlobalGalviren.HandleException(ex);
            }
         }

        private MessagingServerHub CreateHub(POSClientConfig config)
        {
            bool connected = false;
            MessagingServerHub hub = null;
            DateTime start = DateTime.Now;
            // The hub is created and initialized in a task that is waited for. start is reset when
            // Initialize returns, so the ten-second window counts from then.
            GlobalGalviren.RunTask(() =>
            {
                hub = new MessagingServerHub(config.ClientKey);
                hub.Initialize(false, config.MirovikDestinationGroup, config.MirovikClientReconnectIntervalMs, config.MirovikServerUrl, config);
                start = DateTime.Now;
            }).Wait();

            // Checks every 100 ms until the hub is connected and has server state data. For
            // example, data arriving 2.3 s after Initialize is seen after about 23 checks.
            while ((DateTime.Now - start).TotalSeconds < 10)
            {
                if (hub.IsConnected && hub.MMSServerStateData != null)
                {
                    connected = true;
                    break;
                }
                else
                    Thread.Sleep(100);
            }
            if (!connected)
            {
                // The server URL is added to the timeout message only in debug mode; otherwise the
                // suffix is empty.
                String url = GlobalGalviren.IsDebugMode ? config.MirovikServerUrl : "";
                hub.Dispose();
                throw new TimeoutException(Properties.Resources.UIPOSClientConfig_TestFailedWithUrl + url);
            }
            hub.Dispose();
            return hub;
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components such as the tooltip are disposed only on an explicit Dispose
            // call, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnTest = new System.Windows.Forms.Button();
            this.prgProperties = new global::Tools.Windows.Forms.PropertyGrid();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // btnTest
            // 
            this.btnTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnTest.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnTest.Location = new System.Drawing.Point(0, 233);
            this.btnTest.Margin = new System.Windows.Forms.Padding(4);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(91, 28);
            this.btnTest.TabIndex = 1;
            this.btnTest.Text = "Test kom.";
            this.toolTip1.SetToolTip(this.btnTest, "Test komunikácie");
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // prgProperties
            // 
            this.prgProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.prgProperties.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.prgProperties.Location = new System.Drawing.Point(0, 0);
            this.prgProperties.Margin = new System.Windows.Forms.Padding(4);
            this.prgProperties.Name = "prgProperties";
            this.prgProperties.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.prgProperties.Size = new System.Drawing.Size(313, 225);
            this.prgProperties.TabIndex = 0;
            // 
            // UIPOSClientConfig
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.prgProperties);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "UIPOSClientConfig";
            this.Size = new System.Drawing.Size(317, 265);
            this.ResumeLayout(false);

        }
    }
}
