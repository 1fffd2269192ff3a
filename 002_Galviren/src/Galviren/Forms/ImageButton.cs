/*
 * Pairs a picture and a label into one clickable control. Clicks on the control or either child
 * raise ButtonClick, and so do Enter and Space while it has focus, but only while it is enabled.
 * The image switches to the disabled image when the control is disabled. Hovering lightens the
 * background, and moving between the children keeps that highlight.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galviren.Forms
{
    /// <summary>
    /// Tlacidlo s obrazkom a textom pre modru listu formularov. ButtonClick vznikne kliknutim, Enter alebo medzernikom.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ImageButton : UserControl
    {
        private readonly PictureBox picImage = new PictureBox();
        private readonly Label lblText = new Label();
        private readonly ToolTip toolTip = new ToolTip();
        private Image buttonImage;
        private Image buttonDisableImage;
        private string toolTipText;

        public event EventHandler ButtonClick;

        public ImageButton()
        {
            picImage.Dock = DockStyle.Left;
            picImage.Width = 36;
            picImage.SizeMode = PictureBoxSizeMode.CenterImage;
            picImage.BackColor = Color.Transparent;
            lblText.Dock = DockStyle.Fill;
            lblText.TextAlign = ContentAlignment.MiddleLeft;
            lblText.ForeColor = Color.White;
            lblText.BackColor = Color.Transparent;
            // The Fill label is added before the Left picture, because WinForms docks the later
            // control first, so the picture takes its strip before the label fills the rest.
            Controls.Add(lblText);
            Controls.Add(picImage);
            Cursor = Cursors.Hand;
            foreach (Control c in new Control[] { this, picImage, lblText })
            {
                c.Click += (s, e) => OnButtonClick(e);
                c.MouseEnter += (s, e) => SetHot(true);
                // Moving from the picture onto the label fires MouseLeave on the picture; the
                // cursor check keeps the highlight while the pointer is still inside the control.
                c.MouseLeave += (s, e) => SetHot(ClientRectangle.Contains(PointToClient(Cursor.Position)));
            }
        }

        public Image ButtonImage
        {
            get { return buttonImage; }
            set { buttonImage = value; RefreshImage(); }
        }

        public Image ButtonDisableImage
        {
            get { return buttonDisableImage; }
            set { buttonDisableImage = value; RefreshImage(); }
        }

        public string ButtonText
        {
            get { return lblText.Text; }
            set
            {
                lblText.Text = value;
                lblText.Visible = !string.IsNullOrEmpty(value);
                // Without text the label hides and the picture fills the whole control, keeping
                // the image centred.
                picImage.Dock = lblText.Visible ? DockStyle.Left : DockStyle.Fill;
            }
        }

        /// <summary>
        /// Text bublinovej napovedy nad obrazkom a textom tlacidla.
        /// </summary>
        public string ToolTip
        {
            get { return toolTipText; }
            set
            {
                toolTipText = value;
                toolTip.SetToolTip(picImage, value);
                toolTip.SetToolTip(lblText, value);
            }
        }

        void RefreshImage()
        {
            // The disabled image is used only when one is set; otherwise a disabled button keeps
            // its normal image.
            picImage.Image = !Enabled && buttonDisableImage != null ? buttonDisableImage : buttonImage;
            // With no image the picture hides, and the Fill label then takes the full width.
            picImage.Visible = picImage.Image != null;
        }

        void SetHot(bool hot)
        {
            // Disabled buttons never show the highlight, even when MouseEnter fires on them.
            picImage.BackColor = lblText.BackColor = hot && Enabled ? ControlPaint.Light(BackColor) : Color.Transparent;
        }

        protected virtual void OnButtonClick(EventArgs e)
        {
            if (Enabled && ButtonClick != null)
                ButtonClick(this, e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            RefreshImage();
            // Clears a highlight left over from before the state change.
            SetHot(false);
        }

        protected override void OnContextMenuStripChanged(EventArgs e)
        {
            base.OnContextMenuStripChanged(e);
            // The children cover the control's surface, so they get the same menu for right-clicks
            // on them.
            picImage.ContextMenuStrip = lblText.ContextMenuStrip = ContextMenuStrip;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space)
                OnButtonClick(EventArgs.Empty);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Declaring Enter and Space as input keys sends them to OnKeyDown instead of letting
            // the form treat them as dialog keys, such as Enter triggering an AcceptButton.
            return keyData == Keys.Enter || keyData == Keys.Space || base.IsInputKey(keyData);
        }

        protected override void Dispose(bool disposing)
        {
            // The ToolTip is not in Controls, so base.Dispose would not release it.
            if (disposing)
                toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
