/*
 * Builds a fixed-size, topmost, centred dialog from a filling label and a bottom OK button. It
 * starts a Windows Forms timer whose tick closes the form, then blocks in ShowDialog until the
 * form closes either way.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace selreBex
{
    // A message box in managed Windows Forms that closes by itself after a timeout, or when the user closes it.
    public class AutoClosingMessageBox
    {
        public static void Show(string strText, string strCaption, int iTimeout)
        {
            using (Form frmMessage = new Form())
            using (Timer tmrClose = new Timer())
            {
                Label lblText = new Label();
                lblText.Text = strText;
                lblText.Dock = DockStyle.Fill;
                lblText.Padding = new Padding(12);
                Button btnOK = new Button();
                btnOK.Text = "OK";
                btnOK.DialogResult = DialogResult.OK;
                btnOK.Dock = DockStyle.Bottom;

                frmMessage.Text = strCaption;
                frmMessage.ClientSize = new Size(360, 130);
                frmMessage.FormBorderStyle = FormBorderStyle.FixedDialog;
                frmMessage.StartPosition = FormStartPosition.CenterScreen;
                frmMessage.MinimizeBox = false;
                frmMessage.MaximizeBox = false;
                frmMessage.TopMost = true;
                frmMessage.AcceptButton = btnOK;
                frmMessage.Controls.Add(lblText);
                frmMessage.Controls.Add(btnOK);

                // iTimeout is in milliseconds. Below 1, the Interval setter throws
                // ArgumentOutOfRangeException before anything is shown.
                tmrClose.Interval = iTimeout;
                tmrClose.Tick += (sender, e) => frmMessage.Close();
                // Start must come before ShowDialog, which does not return until the form closes.
                // The tick then runs through the dialog's own message loop.
                tmrClose.Start();
                frmMessage.ShowDialog();
            }
        }
    }
}
