using System;
using System.Windows.Forms;
using System.Drawing;
using Tools.ComponentModel.Design;
using Tools.Windows.Forms;
using Tools.ComponentModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO.Ports;

namespace Galviren.Classes.Device.Elfp
{
    [ComVisibleAttribute(false)]
    public class UITelbetecFPConfig : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnTest;
        private System.Windows.Forms.ToolTip toolTip1;
        private Tools.Windows.Forms.PropertyGrid prgProperties;
        private System.Windows.Forms.Button btnBT;
        private System.Windows.Forms.Button btnET;
        private System.Windows.Forms.Button btnReadData;
        private System.Windows.Forms.Button btnTextTemplatePrint;

        public UITelbetecFPConfig()
        {
            InitializeComponent();
        }

        public void LoadPage(ConfigFPTelbetec config)
        {
            if (config == null)
            {
              config = new ConfigFPTelbetec() { PortAuto = true };
            }

            if (this.Parent != null)
              prgProperties.BackColor = this.Parent.BackColor;

            if (this.Parent != null)
              prgProperties.CommandsBackColor = this.Parent.BackColor;

            TypeDescriptor.AddProvider(new ExpandablePropertiesTypeDescriptionProvider(config.GetType()), config.GetType());
            TypeDescriptor.AddProvider(new ExpandablePropertiesTypeDescriptionProvider(typeof(BillItemFormat)), typeof(BillItemFormat));

            if (config != null)
            {
              config.PropertyGrid = this.prgProperties;
              config.Refresh();
            }

            prgProperties.SelectedObject = config;
        }

        public ConfigFPTelbetec SavePage(ConfigFPTelbetec config)
        {
            return prgProperties.SelectedObject as ConfigFPTelbetec;
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
          try
          {
            Elfp e2 = new Elfp(prgProperties.SelectedObject as ConfigFPTelbetec);
            try
            {
              if (e2.TestDevice())
              {
                e2.Config.ProtocolVersion_ = e2.ProtocolAndFirmwareVersion;
                e2.Config.LoadPaymentsState(e2);
                GlobalGalviren.GalvirenMsg.ShowInfoBox(this, "Test prebehol úspešne.");
              }
            }
            finally
            {
              if (e2 != null)
                if (e2.Config != null)
                  if (e2.Comm != null)
                    e2.Comm.Close();
            }
          }
          catch (System.IO.IOException ex1)
          {
            GlobalGalviren.HandleException(ex1);
          }
          catch (Exception ex)
          {
            GlobalGalviren.HandleException(ex);
          }
        }

        private void btnBT_Click(object sender, EventArgs e)
        {
          try
          {
            Elfp elfp = new Elfp(prgProperties.SelectedObject as ConfigFPTelbetec);
            try
            {
              elfp.SetTrainingState(true);
            }
            finally
            {
              if (elfp != null)
                if (elfp.Comm != null)
                  elfp.Comm.Close();
            }
          }
          catch (Exception ex)
          {
            GlobalGalviren.HandleException(ex);
          }
        }

        private void btnET_Click(object sender, EventArgs e)
        {
          try
          {
            Elfp elfp = new Elfp(prgProperties.SelectedObject as ConfigFPTelbetec);
            try
            {
              elfp.SetTrainingState(false);
            }
            finally
            {
              if (elfp != null)
                if (elfp.Comm != null)
                  elfp.Comm.Close();
            }
          }
          catch (Exception ex)
          {
            GlobalGalviren.HandleException(ex);
          }
        }

        private void btnReadData_Click(object sender, EventArgs e)
        {
          try
          {
            ConfigFPTelbetec config = prgProperties.SelectedObject as ConfigFPTelbetec;
            Elfp elfp = new Elfp(config);
            try
            {
              string s = elfp.GetSerialNumber();
              if (!String.IsNullOrEmpty(s))
              {
                config.SerialNumber = s;
                prgProperties.Refresh();
                GlobalGalviren.GalvirenMsg.ShowInfoBox(this, "Nastavenia sa podarilo úspešne prečítať.");
              }
              else
              {
                GlobalGalviren.GalvirenMsg.ShowErrorBox(this, "Nastavenia sa nepodarilo prečítať!");
              }
            }
            finally
            {
              if (elfp != null)
                if (elfp.Comm != null)
                  elfp.Comm.Close();
            }
          }
          catch (Exception ex)
          {
            GlobalGalviren.HandleException(ex);
          }
        }

        private void btnTextTemplatePrint_Click(object sender, EventArgs e)
        {
          try
          {
            Elfp elfp = new Elfp(prgProperties.SelectedObject as ConfigFPTelbetec);
            try
            {
              elfp.PrintTextFormats();
            }
            finally
            {
              if (elfp != null)
                if (elfp.Comm != null)
                  elfp.Comm.Close();
            }
          }
          catch (Exception ex)
          {
            GlobalGalviren.HandleException(ex);
          }
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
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
            this.prgProperties = new Tools.Windows.Forms.PropertyGrid();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.btnReadData = new System.Windows.Forms.Button();
            this.btnTextTemplatePrint = new System.Windows.Forms.Button();
            this.btnBT = new System.Windows.Forms.Button();
            this.btnET = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnTest
            // 
            this.btnTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnTest.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnTest.Location = new System.Drawing.Point(4, 249);
            this.btnTest.Margin = new System.Windows.Forms.Padding(4);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(100, 28);
            this.btnTest.TabIndex = 1;
            this.btnTest.Text = "Test kom.";
            this.toolTip1.SetToolTip(this.btnTest, "Test komunikácie so zariadením");
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // prgProperties
            // 
            this.prgProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.prgProperties.CommandsBackColor = System.Drawing.SystemColors.Control;
            this.prgProperties.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.prgProperties.Location = new System.Drawing.Point(0, 0);
            this.prgProperties.Margin = new System.Windows.Forms.Padding(4);
            this.prgProperties.Name = "prgProperties";
            this.prgProperties.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.prgProperties.Size = new System.Drawing.Size(348, 241);
            this.prgProperties.TabIndex = 0;
            // 
            // btnReadData
            // 
            this.btnReadData.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnReadData.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnReadData.Location = new System.Drawing.Point(112, 249);
            this.btnReadData.Margin = new System.Windows.Forms.Padding(4);
            this.btnReadData.Name = "btnReadData";
            this.btnReadData.Size = new System.Drawing.Size(100, 28);
            this.btnReadData.TabIndex = 2;
            this.btnReadData.Text = "Čítaj nast.";
            this.toolTip1.SetToolTip(this.btnReadData, "Vyčíta nastavenia zo zariadenia (identifikačné číslo).");
            this.btnReadData.UseVisualStyleBackColor = true;
            this.btnReadData.Click += new System.EventHandler(this.btnReadData_Click);
            // 
            // btnTextTemplatePrint
            // 
            this.btnTextTemplatePrint.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnTextTemplatePrint.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnTextTemplatePrint.Location = new System.Drawing.Point(220, 249);
            this.btnTextTemplatePrint.Margin = new System.Windows.Forms.Padding(4);
            this.btnTextTemplatePrint.Name = "btnTextTemplatePrint";
            this.btnTextTemplatePrint.Size = new System.Drawing.Size(100, 28);
            this.btnTextTemplatePrint.TabIndex = 5;
            this.btnTextTemplatePrint.Text = "Tlač textov";
            this.toolTip1.SetToolTip(this.btnTextTemplatePrint, "Vytlačí predlohu textov pre konfiguráciu formátovania.");
            this.btnTextTemplatePrint.UseVisualStyleBackColor = true;
            this.btnTextTemplatePrint.Click += new System.EventHandler(this.btnTextTemplatePrint_Click);
            // 
            // btnBT
            // 
            this.btnBT.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnBT.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnBT.Location = new System.Drawing.Point(391, 249);
            this.btnBT.Margin = new System.Windows.Forms.Padding(4);
            this.btnBT.Name = "btnBT";
            this.btnBT.Size = new System.Drawing.Size(91, 28);
            this.btnBT.TabIndex = 4;
            this.btnBT.Text = "BT";
            this.btnBT.UseVisualStyleBackColor = true;
            this.btnBT.Visible = false;
            this.btnBT.Click += new System.EventHandler(this.btnBT_Click);
            // 
            // btnET
            // 
            this.btnET.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnET.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnET.Location = new System.Drawing.Point(340, 249);
            this.btnET.Margin = new System.Windows.Forms.Padding(4);
            this.btnET.Name = "btnET";
            this.btnET.Size = new System.Drawing.Size(91, 28);
            this.btnET.TabIndex = 3;
            this.btnET.Text = "ET";
            this.btnET.UseVisualStyleBackColor = true;
            this.btnET.Visible = false;
            this.btnET.Click += new System.EventHandler(this.btnET_Click);
            // 
            // UITelbetecFPConfig
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.btnTextTemplatePrint);
            this.Controls.Add(this.btnReadData);
            this.Controls.Add(this.btnET);
            this.Controls.Add(this.btnBT);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.prgProperties);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "UITelbetecFPConfig";
            this.Size = new System.Drawing.Size(351, 281);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
