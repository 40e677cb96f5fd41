/*
 * Wraps two dialogs: a three-button choice of Excel format whose result comes back as
 * ExcelChoiceRes, and a WPF message box whose result is passed through unchanged.
 */
using System.Windows;
using System.Windows.Forms;

namespace WR3PR.Dialog
{
    internal class DefMessageBox : Form
    {

        /// <summary>
        /// Members keep the numeric order of DialogResult, None 0 through Ignore 5, so a cast maps
        /// Yes (6) to xlsx and No (7) to xls; reordering or inserting members breaks that mapping.
        /// </summary>
        public enum ExcelChoiceRes
        {
            None,
            OK,
            Cancel,
            Abort,
            Retry,
            Ignore,
            xlsx,
            xls
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DefMessageBox()
        {
        }

        /// <summary>
        /// Excelファイル出力の拡張子を選択するメッセージ
        /// </summary>
        /// <param name="Title"></param>
        /// <param name="Msg"></param>
        /// <param name="buttonArr"></param>
        /// <returns></returns>
        public ExcelChoiceRes ShowExcelExtension(string Title, string Msg, string[] buttonArr)
        {
            // The DialogResult is cast by number, so Cancel (2) stays Cancel and Yes or No turn
            // into the two format choices.
            return (ExcelChoiceRes)MessageBoxEX.Show(Msg, Title, MessageBoxButtons.YesNoCancel, buttonArr);
        }

        /// <summary>
        /// 汎用メッセージボックス
        /// </summary>
        /// <param name="Title"></param>
        /// <param name="Msg"></param>
        /// <param name="mBt_Type"></param>
        /// <param name="mIcon"></param>
        /// <returns></returns>
        public MessageBoxResult ShowCommonDialog(string Title, string Msg, MessageBoxButton mBt_Type, MessageBoxImage mIcon)
        {
            // Returns the WPF MessageBoxResult, not the Windows Forms DialogResult used by the
            // format choice.
            return System.Windows.MessageBox.Show(Msg, Title, mBt_Type, mIcon);
        }

    }
}
