/*
 * Draws an image border inside a white panel using eight picture boxes: four edge strips docked to
 * the sides with tiled images, and four fixed 20×20 corner pieces layered on top. The constructor
 * only sets the panel colour. InitializeBorder builds the border and should run once the panel has
 * its final size, because corner positions are computed from the current Size. Each further call
 * adds another full set of picture boxes alongside the existing ones.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Galviren.Classes
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GalvirenBorderPanel : Panel
    {
        /// <summary>
        /// Edge strips; docking stretches each strip along its side while the thickness stays at 20
        /// pixels.
        /// </summary>
        PictureBox picTop;
        PictureBox picLeft;
        PictureBox picRight;
        PictureBox picBottom;

        /// <summary>
        /// Corner pieces, placed at absolute positions and anchored to their two nearest panel
        /// edges.
        /// </summary>
        PictureBox picLeftTop;
        PictureBox picLeftBottom;
        PictureBox picRightTop;
        PictureBox picRightBottom;

        public GalvirenBorderPanel()
        {
            this.BackColor = Color.White;
        }

        public void InitializeBorder(Color pictureBackColor)
        {
            picTop = new PictureBox();
            picLeft = new PictureBox();
            picRight = new PictureBox();
            picBottom = new PictureBox();

            picLeftTop = new PictureBox();
            picLeftBottom = new PictureBox();
            picRightTop = new PictureBox();
            picRightBottom = new PictureBox();

            // The supplied colour fills any part of a picture box that its background image does
            // not cover.
            picRightTop.BackColor = picRightBottom.BackColor = picLeftBottom.BackColor = picLeftTop.BackColor = picBottom.BackColor = picRight.BackColor = picLeft.BackColor = picTop.BackColor = pictureBackColor;
            // TabStop is off so keyboard focus never lands on a decorative picture box.
            picRightTop.TabStop = picRightBottom.TabStop = picLeftBottom.TabStop = picLeftTop.TabStop = picBottom.TabStop = picRight.TabStop = picLeft.TabStop = picTop.TabStop = false;

            picTop.BackgroundImage = Galviren.Properties.Resources.border_top;
            picLeft.BackgroundImage = Galviren.Properties.Resources.border_left;
            picRight.BackgroundImage = Galviren.Properties.Resources.border_right;
            picBottom.BackgroundImage = Galviren.Properties.Resources.border_bottom;

            picLeftTop.BackgroundImage = Galviren.Properties.Resources.border_left_top;
            picLeftBottom.BackgroundImage = Galviren.Properties.Resources.border_left_bottom;
            picRightTop.BackgroundImage = Galviren.Properties.Resources.border_right_top;
            picRightBottom.BackgroundImage = Galviren.Properties.Resources.border_right_bottom;

            picTop.Dock = DockStyle.Top;
            picLeft.Dock = DockStyle.Left;
            picRight.Dock = DockStyle.Right;
            picBottom.Dock = DockStyle.Bottom;

            picTop.Dock = DockStyle.Top;
            picLeft.Dock = DockStyle.Left;
            picRight.Dock = DockStyle.Right;
            picBottom.Dock = DockStyle.Bottom;

            picTop.TabIndex = 1;
            picLeft.TabIndex = 2;
            picRight.TabIndex = 3;
            picBottom.TabIndex = 4;

            picLeftTop.TabIndex = 5;
            picLeftBottom.TabIndex = 6;
            picRightTop.TabIndex = 7;
            picRightBottom.TabIndex = 8;


            // Only the thickness in these sizes matters; docking sets the other dimension. For
            // example, picTop's Size(1, 20) becomes a 20-pixel-high strip across the panel width.
            picTop.Size = new Size(1, 20);
            picLeft.Size = new Size(20, 1);
            picRight.Size = new Size(20, 1);
            picBottom.Size = new Size(1, 20);

            picLeftTop.Size = new Size(20, 20);
            picLeftBottom.Size = new Size(20, 20);
            picRightTop.Size = new Size(20, 20);
            picRightBottom.Size = new Size(20, 20);


            // Tile repeats the strip image along the stretched length. For the corners, None draws
            // the image once at the top-left.
            picTop.BackgroundImageLayout = ImageLayout.Tile;
            picLeft.BackgroundImageLayout = ImageLayout.Tile;
            picRight.BackgroundImageLayout = ImageLayout.Tile;
            picBottom.BackgroundImageLayout = ImageLayout.Tile;

            picLeftTop.BackgroundImageLayout = ImageLayout.None;
            picLeftBottom.BackgroundImageLayout = ImageLayout.None;
            picRightTop.BackgroundImageLayout = ImageLayout.None;
            picRightBottom.BackgroundImageLayout = ImageLayout.None;


            // The docked edges are added before the corners, and the corners are then positioned
            // by hand.
            this.Controls.Add(picTop);
            this.Controls.Add(picLeft);
            this.Controls.Add(picRight);
            this.Controls.Add(picBottom);

            // Positions use the panel size at call time; on a 300×200 panel, picRightBottom goes
            // to (280, 180). The anchors then keep each corner the same distance from its edges
            // when the panel resizes.
            picLeftTop.Location = new Point(0, 0);
            picLeftBottom.Location = new Point(0, this.Size.Height - 20);
            picRightTop.Location = new Point(this.Size.Width - 20, 0);
            picRightBottom.Location = new Point(this.Size.Width - 20, this.Size.Height - 20);

            //Anchor
            picLeftTop.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            picLeftBottom.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            picRightTop.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            picRightBottom.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            this.Controls.Add(picLeftTop);
            this.Controls.Add(picLeftBottom);
            this.Controls.Add(picRightTop);
            this.Controls.Add(picRightBottom);

            // Brings the corners above the docked strips, so they cover the strip ends where two
            // edges meet.
            picLeftTop.BringToFront();
            picLeftBottom.BringToFront();
            picRightTop.BringToFront();
            picRightBottom.BringToFront();
        }
    }
}
