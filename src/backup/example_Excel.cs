/*
 * Writes a sample weather-log spreadsheet with fixed values, either as .xlsx through XSSF or as
 * .xls through HSSF behind the shared IWorkbook interface. Each write creates a workbook and
 * pre-creates a 100-row by 6-column grid on one fixed-name sheet. It fills an information block in
 * rows 0 to 6, a header in row 9 and ten timed data rows in rows 10 to 19, then saves to a file.
 * The workbooks are static and shared by all instances, while the sheet and row cursors belong to
 * each instance. After saving, the sheet is dropped and recreated empty.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.IO;

namespace WR3PR.backup
{
    internal class example_Excel
    {

        /// <summary>
        /// Static, so every instance writes into the same workbook, and each call to
        /// WriteExcel_xlsx replaces it.
        /// </summary>
        private static XSSFWorkbook workbookXSS;
        private XSSFSheet InfoSheetXSS;
        
        /// <summary>
        /// Used as a cursor: each block reassigns it to the row it is about to fill.
        /// </summary>
        private XSSFRow SheetRowXSS;
        
        /// <summary>
        /// Static like workbookXSS; Write_to_xlsx and Write_to_xls decide whether it holds an XSSF
        /// or an HSSF workbook.
        /// </summary>
        private static IWorkbook Iworkbook;
        
        private ISheet InfoSheet;

        private IRow SheetRow;

        public void WriteExcel_xlsx()
        {
            // A fresh workbook each call, so creating the fixed-name sheet below cannot clash with
            // a sheet from an earlier run.
            workbookXSS = new XSSFWorkbook();

            workbookXSS.CreateSheet("WR3PR_210201093308-B");
            InfoSheetXSS = (XSSFSheet)workbookXSS.GetSheet("WR3PR_210201093308-B");

            XSSFCellStyle full_cellStyle = (XSSFCellStyle)workbookXSS.CreateCellStyle();
            XSSFCellStyle date_cellStyle = (XSSFCellStyle)workbookXSS.CreateCellStyle();
            XSSFCellStyle time_cellStyle = (XSSFCellStyle)workbookXSS.CreateCellStyle();
            full_cellStyle.SetDataFormat(workbookXSS.GetCreationHelper().CreateDataFormat().GetFormat("yyyy/MM/dd HH:mm:ss"));
            date_cellStyle.SetDataFormat(workbookXSS.GetCreationHelper().CreateDataFormat().GetFormat("yyyy/MM/dd"));
            time_cellStyle.SetDataFormat(workbookXSS.GetCreationHelper().CreateDataFormat().GetFormat("HH:mm:ss"));

            // GetRow and GetCell return null for rows and cells never created, and the code below
            // uses them without null checks. Every cell it touches, rows 0 to 19 and columns 0 to
            // 5, must exist before then; rows 20 to 99 stay empty.
            for (int i = 0; i < 100; i++)
            {
                InfoSheetXSS.CreateRow(i);
                SheetRowXSS = (XSSFRow)InfoSheetXSS.GetRow(i);
                SheetRowXSS.CreateCell(0);
                SheetRowXSS.CreateCell(1);
                SheetRowXSS.CreateCell(2);
                SheetRowXSS.CreateCell(3);
                SheetRowXSS.CreateCell(4);
                SheetRowXSS.CreateCell(5);

            }
            ////列幅設定　256で割った数が項目数の固定小数となる。
            //シート設定
            InfoSheetXSS.SetColumnWidth(0, 6400);
            // Widths are in 1/256 of a character, so 6400, 3840, 2560, 3072 and 5632 give columns
            // of 25, 15, 10, 12 and 22 characters.
            InfoSheetXSS.SetColumnWidth(1, 3840);
            InfoSheetXSS.SetColumnWidth(2, 2560);
            InfoSheetXSS.SetColumnWidth(3, 3072);
            InfoSheetXSS.SetColumnWidth(4, 3072);
            InfoSheetXSS.SetColumnWidth(5, 5632);

            //Index
            SheetRowXSS = (XSSFRow)InfoSheetXSS.GetRow(0);
            SheetRowXSS.GetCell(0).SetCellValue("Start Time");
            SheetRowXSS.GetCell(1).SetCellValue("2021/1/20 13:15");

            SheetRowXSS = (XSSFRow)InfoSheetXSS.GetRow(1);
            SheetRowXSS.GetCell(0).SetCellValue("Logging Interval");
            SheetRowXSS.GetCell(1).SetCellValue("5 Seconds");

            SheetRowXSS = (XSSFRow)InfoSheetXSS.GetRow(2);
            SheetRowXSS.GetCell(0).SetCellValue("Wind SpeedUnit");
            SheetRowXSS.GetCell(1).SetCellValue("deg C");

            SheetRowXSS = (XSSFRow)InfoSheetXSS.GetRow(3);
            SheetRowXSS.GetCell(0).SetCellValue("Atmospheric PressureUnit");
            SheetRowXSS.GetCell(1).SetCellValue("hPa");

            SheetRowXSS = (XSSFRow)InfoSheetXSS.GetRow(4);
            SheetRowXSS.GetCell(0).SetCellValue("Sensor Address");
            SheetRowXSS.GetCell(1).SetCellValue("1");

            SheetRowXSS = (XSSFRow)InfoSheetXSS.GetRow(5);
            SheetRowXSS.GetCell(0).SetCellValue("WR3PTX SN");
            SheetRowXSS.GetCell(1).SetCellValue("2111AA1102");

            SheetRowXSS = (XSSFRow)InfoSheetXSS.GetRow(6);
            SheetRowXSS.GetCell(0).SetCellValue("WR3PRX SN");
            SheetRowXSS.GetCell(1).SetCellValue("2111AB1102");

            // Rows 7 and 8 stay blank to separate the information block from this header; data
            // rows begin at row 10.
            SheetRowXSS = (XSSFRow)InfoSheetXSS.GetRow(9);
            SheetRowXSS.GetCell(0).SetCellValue("yyyy/MM/dd HH:mm:ss");
            SheetRowXSS.GetCell(1).SetCellValue("yyyy/MM/dd");
            SheetRowXSS.GetCell(2).SetCellValue("HH:mm:ss");
            SheetRowXSS.GetCell(3).SetCellValue("Wind Speed");
            SheetRowXSS.GetCell(4).SetCellValue("Temperature");
            SheetRowXSS.GetCell(5).SetCellValue("Atmospheric Pressure");
            // Row i gets the start time plus i seconds, so rows 10 to 19 hold 13:15:10 through
            // 13:15:19 and the row index doubles as the offset.
            for (int i = 10; i < 20; i++)
            {
                SheetRowXSS = (XSSFRow)InfoSheetXSS.GetRow(i);

                // The same DateTime goes into three cells, stored as a date serial number, and
                // only the style picks which part is shown: full date and time, date only, or time
                // only.
                DateTime d = DateTime.Parse("2021/1/20 13:15:00").AddSeconds(i);
                SheetRowXSS.GetCell(0).SetCellValue(d);
                SheetRowXSS.GetCell(1).SetCellValue(d);
                SheetRowXSS.GetCell(2).SetCellValue(d);
                SheetRowXSS.GetCell(3).SetCellValue(20.1);
                SheetRowXSS.GetCell(4).SetCellValue(30.2);
                SheetRowXSS.GetCell(5).SetCellValue(1012);
                // Three styles, created once above, are shared by every data row instead of one
                // style per cell; columns 3 to 5 keep their existing style, so 20.1, 30.2 and 1012
                // show as plain numbers.
                SheetRowXSS.GetCell(0).CellStyle = full_cellStyle;
                SheetRowXSS.GetCell(1).CellStyle = date_cellStyle;
                SheetRowXSS.GetCell(2).CellStyle = time_cellStyle;
            }
            // The file name ends in twelve digits of the current local time as yyMMddHHmmss plus
            // -B.xlsx; FileMode.Create overwrites a file of the same name, and the stream is
            // closed when the block ends.
            using (FileStream FS = new FileStream("D:\\Desktop\\210129082918\\" + DateTime.Now.ToString("yyMMddHHmmss") + "-B.xlsx", FileMode.Create))
            {
                workbookXSS.Write(FS);
            }
            // Leaves the saved workbook holding one empty sheet under the same name.
            SheetClear();
        }

        /// <summary>
        /// Both entry points only choose the format through the workbook type and share WriteExcel;
        /// each call replaces the static Iworkbook, dropping the previous one.
        /// </summary>
        public void Write_to_xlsx(string path)
        {
            Iworkbook = new XSSFWorkbook();
            WriteExcel(path);
        }
        public void Write_to_xls(string path)
        {
            Iworkbook = new HSSFWorkbook();
            WriteExcel(path);
        }

        /// <summary>
        /// Writes through IWorkbook, ISheet and IRow only, so the same steps produce .xls or .xlsx;
        /// path is the full output path handed to FileStream.
        /// </summary>
        public void WriteExcel(string path)
        { 
            Iworkbook.CreateSheet("WR3PR_210201093308-B");
            InfoSheet = Iworkbook.GetSheet("WR3PR_210201093308-B");
            
            // Five styles are made once per workbook and shared by all data rows; a style belongs
            // to the workbook that created it, so each new workbook needs its own set.
            ICellStyle fullSetting = Iworkbook.CreateCellStyle();
            ICellStyle dateSetting = Iworkbook.CreateCellStyle();
            ICellStyle timeSetting = Iworkbook.CreateCellStyle();
            ICellStyle windSetting = Iworkbook.CreateCellStyle();
            ICellStyle pressureSetting = Iworkbook.CreateCellStyle();
            ICreationHelper createHelper = Iworkbook.GetCreationHelper();
            // GetFormat returns the index of a matching format in this workbook's format table or
            // adds a new custom entry, so the same strings work in both file types.
            fullSetting.DataFormat = createHelper.CreateDataFormat().GetFormat("DD/MM/YY HH:MM");
            dateSetting.DataFormat = createHelper.CreateDataFormat().GetFormat("yyyy/MM/dd");
            timeSetting.DataFormat = createHelper.CreateDataFormat().GetFormat("HH:mm:ss");
            windSetting.DataFormat = createHelper.CreateDataFormat().GetFormat("0.0");
            pressureSetting.DataFormat = createHelper.CreateDataFormat().GetFormat("0");

            
            // Pre-creates the same 100 by 6 grid as the xlsx method, because the lines below fetch
            // rows and cells without null checks.
            for (int i = 0; i < 100; i++)
            {
                InfoSheet.CreateRow(i);
                SheetRow = InfoSheet.GetRow(i);
                SheetRow.CreateCell(0);
                SheetRow.CreateCell(1);
                SheetRow.CreateCell(2);
                SheetRow.CreateCell(3);
                SheetRow.CreateCell(4);
                SheetRow.CreateCell(5);
            }
            ////列幅設定　256で割った数が項目数の固定小数となる。
            InfoSheet.SetColumnWidth(0, 6400);
            InfoSheet.SetColumnWidth(1, 3840);
            InfoSheet.SetColumnWidth(2, 2560);
            InfoSheet.SetColumnWidth(3, 3072);
            InfoSheet.SetColumnWidth(4, 3072);
            InfoSheet.SetColumnWidth(5, 5632);
            //Index
            SheetRow = InfoSheet.GetRow(0);
            SheetRow.GetCell(0).SetCellValue("Start Time");
            SheetRow.GetCell(1).SetCellValue("2021/1/20 13:15");

            SheetRow = InfoSheet.GetRow(1);
            SheetRow.GetCell(0).SetCellValue("Logging Interval");
            SheetRow.GetCell(1).SetCellValue("5 Seconds");

            SheetRow = InfoSheet.GetRow(2);
            SheetRow.GetCell(0).SetCellValue("Wind SpeedUnit");
            SheetRow.GetCell(1).SetCellValue("deg C");

            SheetRow = InfoSheet.GetRow(3);
            SheetRow.GetCell(0).SetCellValue("Atmospheric PressureUnit");
            SheetRow.GetCell(1).SetCellValue("hPa");

            SheetRow = InfoSheet.GetRow(4);
            SheetRow.GetCell(0).SetCellValue("Sensor Address");
            SheetRow.GetCell(1).SetCellValue("1");

            SheetRow = InfoSheet.GetRow(5);
            SheetRow.GetCell(0).SetCellValue("WR3PTX SN");
            SheetRow.GetCell(1).SetCellValue("2111AA1102");

            SheetRow = InfoSheet.GetRow(6);
            SheetRow.GetCell(0).SetCellValue("WR3PRX SN");
            SheetRow.GetCell(1).SetCellValue("2111AB1102");



            // This header fills columns 0 to 4; column 5 is created and widened but left empty.
            SheetRow = InfoSheet.GetRow(9);
            SheetRow.GetCell(0).SetCellValue("Date");
            SheetRow.GetCell(1).SetCellValue("Time");
            SheetRow.GetCell(2).SetCellValue("Wind Speed");
            SheetRow.GetCell(3).SetCellValue("Temperature");
            SheetRow.GetCell(4).SetCellValue("Atmospheric Pressure");
            // Row i again holds the start time plus i seconds, so rows 10 to 19 run from 13:15:10
            // to 13:15:19.
            for (int i = 10; i < 20; i++)
            {
                SheetRow = InfoSheet.GetRow(i);

                DateTime d = DateTime.Parse("2021/1/20 13:15:00").AddSeconds(i);
                SheetRow.GetCell(0).SetCellValue(d);
                SheetRow.GetCell(1).SetCellValue(d);
                SheetRow.GetCell(2).SetCellValue(20.1);
                SheetRow.GetCell(3).SetCellValue(30.2);
                SheetRow.GetCell(4).SetCellValue(1012);
                // Column 0 shows the DateTime as DD/MM/YY HH:MM and column 1 shows only its time.
                // Temperature reuses windSetting, so both wind speed and temperature show one
                // decimal (20.1 stays 20.1, 20 would show 20.0). Pressure uses "0", so 1012 shows
                // as 1012 and 1012.6 would display as 1013 while the stored value stays unchanged.
                SheetRow.GetCell(0).CellStyle = fullSetting;
                SheetRow.GetCell(1).CellStyle = timeSetting;
                SheetRow.GetCell(2).CellStyle = windSetting;
                SheetRow.GetCell(3).CellStyle = windSetting;
                SheetRow.GetCell(4).CellStyle = pressureSetting;
            }
            // FileMode.Create creates the file or overwrites an existing one, and the stream is
            // closed when the block ends.
            using (FileStream FS = new FileStream(path, FileMode.Create))
            {
                Iworkbook.Write(FS);
            }
            // After saving, the filled sheet is removed and an empty one with the same name put in
            // its place; the file already written is not affected.
            Iworkbook.RemoveSheetAt(0);
            Iworkbook.CreateSheet("WR3PR_210201093308-B");
            InfoSheet = Iworkbook.GetSheet("WR3PR_210201093308-B");
        }

        /// <summary>
        /// Resets workbookXSS to one empty sheet under the fixed name, as WriteExcel does for
        /// Iworkbook at its end.
        /// </summary>
        private void SheetClear()
        {
            workbookXSS.RemoveSheetAt(0);
            workbookXSS.CreateSheet("WR3PR_210201093308-B");
            InfoSheetXSS = (XSSFSheet)workbookXSS.GetSheet("WR3PR_210201093308-B");
        }
    }
}
