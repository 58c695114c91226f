/*
 * Modeless progress dialog with a Cancel button. The caller sets its write-only properties and
 * polls IsAborting between Application.DoEvents calls. Cancel, or closing the window while it is
 * visible, only raises the abort flag. On load it fits its client area to its controls and centers
 * on Owner, so it must be shown with an owner.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SATDataFileIO
{
    public partial class FormWaitDialog : Form
    {
        private bool bAborting = false;

        public FormWaitDialog()
        {
            InitializeComponent();
        }

        #region Delegation member

        public string TitleMsg
        {
            set { this.Text = value; }
        }

        public string ProgressMsg
        {
            set { labelProgress.Text = value; }
        }

        public int ProgressMax
        {
            set { progBarMeter.Maximum = value; }
        }

        public int ProgressMin
        {
            set { progBarMeter.Minimum = value; }
        }

        /// <summary>
        /// Values outside the bar's Minimum to Maximum range are ignored rather than clamped, e.g.
        /// 103 leaves the bar where it was.
        /// </summary>
        public int ProgressValue
        {
            set 
            {
                if(value >= progBarMeter.Minimum && value <= progBarMeter.Maximum)
                {
                    progBarMeter.Value = value; 
                    
                }
            }
        }

        public int ProgressStep
        {
            set { progBarMeter.Step = value; }
        }

        public bool IsAborting
        {
            get { return bAborting; }
        }

        #endregion

        #region Event
        private void btnCancel_Click(object sender, EventArgs e)
        {
            bAborting = true;
        }

        /// <summary>
        /// A visible dialog refuses to close and records an abort, so the title-bar close button
        /// acts like Cancel.
        /// </summary>
        private void FormWaitDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if(this.Visible)
            {
                bAborting = true;
                e.Cancel = true;
            }
        }

        private void FormWaitDialog_Load(object sender, EventArgs e)
        {
            #region Resizing window
            int minLeft = int.MaxValue, minTop = int.MaxValue;
            int maxRight = -1, maxBottom = -1;

            foreach(Control con in this.Controls)
            {
                if (con.Left < minLeft) minLeft = con.Left;
                if (con.Top < minTop) minTop = con.Top;

                if ((con.Left + con.Width) > maxRight) maxRight = con.Left + con.Width;
                if ((con.Top + con.Height) > maxBottom) maxBottom = con.Top + con.Height;
            }
            // Right and bottom margins equal the smallest left and top offsets: with the designer
            // layout, offsets 12 and 12 plus extents 336 and 69 give a client area of 348 by 81.
            this.ClientSize = new Size(maxRight + minLeft, maxBottom + minTop);

            this.Location = new Point(Owner.Location.X + (Owner.Width - this.Width) / 2,
                                      Owner.Location.Y + (Owner.Height - this.Height) / 2);
            #endregion  
        }
        #endregion
    }
}
