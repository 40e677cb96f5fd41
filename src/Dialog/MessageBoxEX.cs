/*
 * A Windows Forms message box whose buttons carry captions chosen by the caller. It is built from
 * plain Windows Forms controls, with no Win32 hooks, so it runs wherever Windows Forms does.
 */
using System.Drawing;
using System.Windows.Forms;

namespace WR3PR.Dialog
{
    /// <summary>
    /// ボタンの表示文字を指定できるメッセージボックス
    /// </summary>
    internal static class MessageBoxEX
    {
        /// <summary>
        /// Shows the text under the caption with the three YesNoCancel buttons, the program's only
        /// kind, captioned in order by buttonTitles; closing the window answers Cancel.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <param name="buttons"></param>
        /// <param name="buttonTitles"></param>
        /// <returns></returns>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, string[] buttonTitles)
        {
            DialogResult[] results = new DialogResult[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
            using (Form form = new Form())
            {
                form.Text = caption;
                form.ClientSize = new Size(330, 110);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MaximizeBox = false;
                form.MinimizeBox = false;
                form.ShowInTaskbar = false;

                Label label = new Label { Text = text, Dock = DockStyle.Fill, Padding = new Padding(12), TextAlign = ContentAlignment.MiddleLeft };
                // Right to left, so the last button is added first and the captions read in order.
                FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(6) };
                for (int i = results.Length - 1; i >= 0; i--)
                {
                    Button button = new Button { Text = buttonTitles[i], DialogResult = results[i] };
                    panel.Controls.Add(button);
                    if (results[i] == DialogResult.Cancel)
                    {
                        form.CancelButton = button;
                    }
                }
                form.Controls.Add(label);
                form.Controls.Add(panel);
                return form.ShowDialog();
            }
        }
    }
}
