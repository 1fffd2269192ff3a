namespace Galviren.Classes.Device.Display
{
    partial class UIDisplayConfig
    {
        private System.ComponentModel.IContainer components = null;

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
            this.btnTest = new System.Windows.Forms.Button();
            this.prgProperties = new global::Tools.Windows.Forms.PropertyGrid();
            this.SuspendLayout();
            // 
            // btnTest
            // 
            this.btnTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnTest.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnTest.Location = new System.Drawing.Point(5, 251);
            this.btnTest.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(100, 28);
            this.btnTest.TabIndex = 5;
            this.btnTest.Text = "Test kom.";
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
            this.prgProperties.Location = new System.Drawing.Point(1, 2);
            this.prgProperties.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.prgProperties.Name = "prgProperties";
            this.prgProperties.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.prgProperties.Size = new System.Drawing.Size(348, 241);
            this.prgProperties.TabIndex = 4;
            // 
            // UIDisplayConfig
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.prgProperties);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "UIDisplayConfig";
            this.Size = new System.Drawing.Size(351, 281);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btnTest;
        private global::Tools.Windows.Forms.PropertyGrid prgProperties;
    }
}
