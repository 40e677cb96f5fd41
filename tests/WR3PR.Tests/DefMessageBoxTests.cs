/*
 * The Excel type choice: the three-button box answers with the format whose button is clicked.
 */
using System.Linq;
using System.Windows.Forms;
using WR3PR.Dialog;
using Xunit;

namespace WR3PR.Tests
{
    public class DefMessageBoxTests
    {
        /// <summary>
        /// Clicks the button with the given caption, or closes the window when caption is null,
        /// once the modal box is open.
        /// </summary>
        [Theory]
        [InlineData("xlsx", "xlsx")]
        [InlineData("xls", "xls")]
        [InlineData("Cancel", "Cancel")]
        [InlineData(null, "Cancel")]
        public void ShowExcelExtension_ReturnsTheChosenType(string caption, string expected)
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Export");
                if (box == null)
                {
                    return;
                }
                timer.Stop();
                if (caption == null)
                {
                    box.Close();
                    return;
                }
                Button button = box.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == caption);
                button.PerformClick();
            };
            timer.Start();

            DefMessageBox.ExcelChoiceRes result = new DefMessageBox().ShowExcelExtension("Export", "Choose the Excel type", new string[] { "xlsx", "xls", "Cancel" });

            timer.Dispose();
            Assert.Equal(expected, result.ToString());
        }
    }
}
