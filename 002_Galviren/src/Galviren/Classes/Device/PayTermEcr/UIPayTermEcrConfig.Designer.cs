namespace Galviren.Classes.Device.PayTermEcr
{
    partial class UIPayTermEcrConfig
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.prgProperties = new Tools.Windows.Forms.PropertyGrid();
            this.btnTest = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // prgProperties
            // 
            this.prgProperties.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right);
            this.prgProperties.CommandsBackColor = System.Drawing.SystemColors.Control;
            this.prgProperties.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.prgProperties.Location = new System.Drawing.Point(0, 0);
            this.prgProperties.Margin = new System.Windows.Forms.Padding(4);
            this.prgProperties.Name = "prgProperties";
            this.prgProperties.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.prgProperties.Size = new System.Drawing.Size(348, 241);
            this.prgProperties.TabIndex = 1;
            // 
            // btnTest
            // 
            this.btnTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnTest.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnTest.Location = new System.Drawing.Point(4, 249);
            this.btnTest.Margin = new System.Windows.Forms.Padding(4);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(100, 28);
            this.btnTest.TabIndex = 2;
            this.btnTest.Text = "Test kom.";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click_1);
            // 
            // UIPayTermEcrConfig
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.prgProperties);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "UIPayTermEcrConfig";
            this.Size = new System.Drawing.Size(351, 281);
            this.ResumeLayout(false);

        }

        #endregion

        private Tools.Windows.Forms.PropertyGrid prgProperties;
        private System.Windows.Forms.Button btnTest;

    }
}
