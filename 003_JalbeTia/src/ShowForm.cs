using System;
using System.Windows.Forms;
using JalbeTia;

namespace JalbeTia
{
    /// <summary>
    /// A transient form whose only job is to show one error message and close itself.
    /// </summary>
    internal class ShowForm : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Kept from the constructor until Load, where it becomes the message box body.
        /// </summary>
        string text;

        public ShowForm(string text)
        {
            //
            // Required for Windows Form Designer support
            //
            this.text = text;

            InitializeComponent();
        }

        private void DMTest_Load(object sender, EventArgs e)
        {
            // Brings this form forward first, so the error box opened next is not left behind
            // other windows.
            try { EmbeddedCash.SetForegroundWindow(Handle); } catch (Exception) { }
            MessageBox.Show(text, "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // Closing from Load ends the form as soon as the message box is dismissed.
            Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }



        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DMTest
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(228, 166);
            this.Name = "DMTest";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DMTest";
            this.Load += new System.EventHandler(this.DMTest_Load);
            this.ResumeLayout(false);
        }
        #endregion

    }
}
