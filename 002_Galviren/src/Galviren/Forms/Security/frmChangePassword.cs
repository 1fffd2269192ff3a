/*
 * Asks for a new password twice. On OK both entries are trimmed and compared. A match stores the
 * password, or its hash from frmCheckPassword.clsPassword, in Tag and closes with DialogResult.OK.
 * A mismatch shows a message and selects the confirmation box again.
 */
using System;
using System.Windows.Forms;

namespace Galviren.Forms.Security
{
    /// <summary>
    /// Zadanie noveho hesla. Po OK je nove heslo (alebo jeho hash) v Tag.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class frmChangePassword : Form
    {
        private bool isHashPassword;
        private Label lblPassword;
        private Label lblPasswordConfirm;
        private TextBox txtPassword;
        private TextBox txtPasswordConfirm;
        private Button btnOk;
        private Button btnCancel;

        public frmChangePassword(bool isHashPassword)
        {
            this.isHashPassword = isHashPassword;
            InitializeComponent();
            // Runs after InitializeComponent, so the resource texts replace the fixed texts set
            // there.
            btnOk.Text = Galviren.Properties.Resources.OK;
            btnCancel.Text = Galviren.Properties.Resources.Close;
            this.Text = Galviren.Properties.Resources.Password;
        }

        private void InitializeComponent()
        {
            this.lblPassword = new Label();
            this.lblPasswordConfirm = new Label();
            this.txtPassword = new TextBox();
            this.txtPasswordConfirm = new TextBox();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();

            this.lblPassword.Location = new System.Drawing.Point(10, 13);
            this.lblPassword.Size = new System.Drawing.Size(110, 20);
            this.lblPassword.Text = "Nové heslo";

            this.txtPassword.Location = new System.Drawing.Point(125, 10);
            this.txtPassword.Size = new System.Drawing.Size(160, 22);
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.TabIndex = 1;

            this.lblPasswordConfirm.Location = new System.Drawing.Point(10, 43);
            this.lblPasswordConfirm.Size = new System.Drawing.Size(110, 20);
            this.lblPasswordConfirm.Text = "Potvrdenie hesla";

            this.txtPasswordConfirm.Location = new System.Drawing.Point(125, 40);
            this.txtPasswordConfirm.Size = new System.Drawing.Size(160, 22);
            this.txtPasswordConfirm.PasswordChar = '*';
            this.txtPasswordConfirm.TabIndex = 2;

            this.btnOk.Location = new System.Drawing.Point(125, 75);
            this.btnOk.Size = new System.Drawing.Size(78, 24);
            this.btnOk.TabIndex = 3;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);

            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(207, 75);
            this.btnCancel.Size = new System.Drawing.Size(78, 24);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Zrušiť";

            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(297, 110);
            this.Controls.AddRange(new Control[] { this.lblPassword, this.txtPassword, this.lblPasswordConfirm, this.txtPasswordConfirm, this.btnOk, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmChangePassword";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Heslo sa porovnava orezane, rovnako ako vo frmCheckPassword.
            string password = txtPassword.Text.Trim();
            // On a mismatch the dialog stays open and Tag is left unset.
            if (password != txtPasswordConfirm.Text.Trim())
            {
                MessageBox.Show(this, Galviren.Properties.Resources.PasswordInvalid, Classes.GlobalGalviren.ProductName);
                txtPasswordConfirm.SelectAll();
                txtPasswordConfirm.Focus();
                return;
            }
            // The constructor flag picks between storing the plain password and its hash.
            this.Tag = isHashPassword ? new frmCheckPassword.clsPassword().GetHashPassword(password) : password;
            // Callers should read Tag only when the result is OK; Cancel closes with Tag unset.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
