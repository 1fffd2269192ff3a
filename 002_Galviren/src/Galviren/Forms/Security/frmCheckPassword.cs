/*
 * Password prompt that compares the entered text with an expected value given to the constructor,
 * hashing the input first with the nested clsPassword when asked to. Enter in the text box or the
 * OK button trims the input and checks it. A match sets DialogResult.OK and closes the form; a
 * mismatch shows a message and reselects the text. Escape sets DialogResult.Cancel, which closes
 * the form when it is shown with ShowDialog. clsPassword also offers a reversible character shift
 * and an MD5 digest written as concatenated decimal bytes.
 */
using System;
using System.Windows.Forms;

namespace Galviren.Forms.Security
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class frmCheckPassword : Form
    {
        #region Class variable declaration

        public System.Windows.Forms.Button btnCancel;
               
        public System.Windows.Forms.Label lblPassword;

        public System.Windows.Forms.Button btnLogin;

        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Expected value. It holds a digest string when isHashPassword is true; otherwise it is
        /// compared directly with the plain input.
        /// </summary>
        private string successfulPassword;

        private bool isHashPassword = true;

        #endregion

        private System.Windows.Forms.TextBox txtPassword;

        #region Konstruktor a destructor

        /// <summary>
        /// Label, button and title texts come from localized resources.
        /// </summary>
        public frmCheckPassword(string successfulPassword, bool isHashPassword)
        {
            this.isHashPassword = isHashPassword;
            this.successfulPassword = successfulPassword;
            
            InitializeComponent();
                        
            lblPassword.Text = Galviren.Properties.Resources.Password;
                        
            btnLogin.Text = Galviren.Properties.Resources.OK;
            btnCancel.Text = Galviren.Properties.Resources.Close;
            this.Text = Galviren.Properties.Resources.PasswordCheck;
        }

        /// <summary>
        /// Only the label gets the given caption; the buttons and the title keep the texts set in
        /// InitializeComponent.
        /// </summary>
        public frmCheckPassword(string successfulPassword, string passwordTitle, bool isHashPassword)
        {
            this.isHashPassword = isHashPassword;
            this.successfulPassword = successfulPassword;

            InitializeComponent();

            lblPassword.Text = passwordTitle;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose (disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnLogin = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(10, 13);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(86, 27);
            this.lblPassword.TabIndex = 2;
            this.lblPassword.Text = "Heslo";
            // 
            // txtPassword
            // 
            this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPassword.Location = new System.Drawing.Point(60, 9);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(195, 22);
            this.txtPassword.TabIndex = 1;
            this.txtPassword.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.component_KeyPress);
            // 
            // btnLogin
            // 
            this.btnLogin.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnLogin.Location = new System.Drawing.Point(177, 46);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(78, 24);
            this.btnLogin.TabIndex = 3;
            this.btnLogin.Text = "OK";
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            this.btnLogin.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.component_KeyPress);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(164, 141);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(68, 24);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Zrušiť";
            this.btnCancel.Visible = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.btnCancel.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.component_KeyPress);
            // 
            // frmCheckPassword
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.ClientSize = new System.Drawing.Size(266, 82);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnLogin);
            this.Controls.Add(this.lblPassword);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(274, 119);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(274, 113);
            this.Name = "frmCheckPassword";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Overenie užívateľa";
            this.Load += new System.EventHandler(this.frmLoginAdmin_Load);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.component_KeyPress);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Pomocné procedúry

        private void LoadForm()
        {
        }

        /// <summary>
        /// Exact string equality: with hashing, the digest of the input is compared with the stored
        /// digest; without it, the trimmed plain text is compared.
        /// </summary>
        private void LoginAdmin(string password)
        {
            try
            {
                if (isHashPassword)
                {
                    clsPassword clsPswd = new clsPassword();
                    password = clsPswd.GetHashPassword(password);                    
                }
                if (password == successfulPassword)
                {
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                {
                    MessageBox.Show(this, Galviren.Properties.Resources.PasswordInvalid, Classes.GlobalGalviren.ProductName);                                        
                    txtPassword.SelectAll();
                    txtPassword.Focus();
                }

            }
            catch (Exception ex)
            {
                // Errors are reported and the form stays open.
                Classes.GlobalGalviren.HandleException(ex, true);
            }
        }
                
        private void Cancel()
        {
            this.DialogResult = DialogResult.Cancel;
        }
        #endregion

        #region Event handlery pre form a ovládacie prvky
        private void btnLogin_Click(object sender, System.EventArgs e)
        {
            // Input is trimmed, so "abc " matches an expected "abc".
            LoginAdmin(txtPassword.Text.Trim());
        }

        private void component_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Escape from the text box, either button or the form cancels. Enter (carriage return)
            // triggers the check only when it comes from txtPassword.
            if (e.KeyChar == (char)System.Windows.Forms.Keys.Escape)
            {
                Cancel();
            }
            else if (e.KeyChar == '\r' && sender == txtPassword)
            {
                LoginAdmin(txtPassword.Text.Trim());
            }
        }

        private void frmLoginAdmin_Load(object sender, EventArgs e)
        {            
            LoadForm();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Cancel();
        }
        #endregion

        [System.Runtime.InteropServices.ComVisible(false)]
        public class clsPassword
        {
            public const string EmptyPass = "2122914021714301784233128915223624866126";

            public clsPassword()
            {
            }

            #region Verejné procedúry

            /// <summary>
            /// Hashes the untrimmed plain input and compares the result with the stored digest;
            /// unlike the form, it does not trim.
            /// </summary>
            public bool CheckPassword(string hashPassword, string normalPassword)
            {
                bool functionReturnValue = false;
                if (this.GetHashPassword(normalPassword) == hashPassword)
                {                    
                    functionReturnValue = true;
                }
                return functionReturnValue;
            }

            /// <summary>
            /// Vrati zakodovane heslo.
            /// </summary>
            public string GetCodePassword(string password)
            {
                // Encoding trims but decoding does not, so decoding the encoded form of " ab "
                // gives "ab".
                return CodePassword(password.Trim());
            }

            /// <summary>
            /// Vrati dekodovane heslo.
            /// </summary>
            public string GetDecodePassword(string password)
            {
                return DecodePassword(password);
            }

            /// <summary>
            /// Vrati hash heslo.
            /// </summary>
            public string GetHashPassword(string password)
            {
                return ComputeHashMD5(password);
            }
            #endregion

            #region Private procedury

            /// <summary>
            /// Zakoduje heslo.
            /// </summary>
            private string CodePassword(string password)
            {
                // Shifts each character down by 20 code units; for example, 'a' (97) becomes 'M'
                // (77). Values below 20 wrap through the char cast (10 becomes 65526), and
                // DecodePassword wraps them back.
                string r = "";
                for (int i = 0; i < password.Length; i++)
                {
                    r += ((char)(password[i] - (char)20)).ToString();
                }
                return r;
            }

            /// <summary>
            /// Dekoduje heslo.
            /// </summary>
            private string DecodePassword(string password)
            {
                // Inverse of CodePassword: each character is shifted up by 20 and wraps back at
                // 65536.
                string r = "";
                for (int i = 0; i < password.Length; i++)
                {
                    r += ((char)(password[i] + (char)20)).ToString();
                }
                return r;
            }

            /// <summary>
            /// Zasifruje hash heslo.
            /// </summary>
            private string ComputeHashMD5(string password)
            {
                // Characters below 256 give one byte each. If any character has a non-zero high
                // byte, every character gives its low byte and then its high byte: "ab" gives 97,
                // 98, and "aČ" (Č is 268) gives 97, 0, 12, 1.
                int passwLen = password.Length;

                for (int i = 0; i < password.Length; i++)
                {
                    int ch = (int)password[i];
                    int l = 0;
                    int h = 0;
                    GetLowHighInt(ch, ref l, ref h);

                    if (h != 0)
                    {
                        //heslo je v unicode
                        passwLen *= 2;
                        break;
                    }
                }
                byte[] passwArray = new byte[passwLen];

                int count = 0;
                for (int i = 0; i < password.Length; i++)
                {
                    int ch = (int)password[i];
                    int l = 0;
                    int h = 0;
                    GetLowHighInt(ch, ref l, ref h);

                    passwArray[count++] = Convert.ToByte(l);

                    // The doubled length marks the two-byte layout. An empty password yields zero
                    // bytes, and that empty input is what gets hashed.
                    if (passwLen == password.Length * 2)
                    {
                        passwArray[count++] = Convert.ToByte(h);
                    }
                }

                System.Security.Cryptography.MD5CryptoServiceProvider oMD5 = new System.Security.Cryptography.MD5CryptoServiceProvider();

                byte[] binaryRes = oMD5.ComputeHash(passwArray);

                string r = "";

                // Each of the 16 digest bytes is written in decimal with no padding or separator;
                // bytes 5 and 200 give "5200". The result is therefore 16 to 48 characters long.
                for (int i = 0; i < binaryRes.Length; i++)
                    r += binaryRes[i].ToString();

                return r;
            }

            /// <summary>
            /// Splits a value from 0 to 65535 into its low and high bytes: 268 gives l = 12 and h =
            /// 1. Outside that range it returns false and leaves both refs unchanged. A char is
            /// always in range, and the callers ignore the return value.
            /// </summary>
            private bool GetLowHighInt(int number, ref int intL, ref int intH)
            {
                bool r = false;
                if (number >= 0 && number <= 65535)
                    r = true;
                else
                {
                    return false;
                }
                intL = number % 256;
                intH = (number - intL) / 256;
                return r;
            }
            #endregion
        }
    }
}
