/*
 * The sample workbook: each writer saves a file that NPOI reads back with what it filled in, in
 * the formats that it set.
 */
using System;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using WR3PR.backup;
using Xunit;

namespace WR3PR.Tests
{
    public class ExampleExcelTests
    {
        /// <summary>
        /// Label and value pairs that rows 0 to 6 of every sample sheet must hold in columns 0 and
        /// 1, checked the same way for each writer.
        /// </summary>
        private static readonly string[,] Information = new string[,]
        {
            { "Start Time", "2021/1/20 13:15" },
            { "Logging Interval", "5 Seconds" },
            { "Wind SpeedUnit", "deg C" },
            { "Atmospheric PressureUnit", "hPa" },
            { "Sensor Address", "1" },
            { "WR3PTX SN", "2111AA1102" },
            { "WR3PRX SN", "2111AB1102" },
        };

        /// <summary>
        /// Reads the file back and checks the sample's sheet and its information block.
        /// </summary>
        private static ISheet ReadSheet(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // WorkbookFactory picks HSSF or XSSF from the stream's content, so one reader
                // serves both xls and xlsx files; the sheet name is fixed in the sample.
                ISheet sheet = WorkbookFactory.Create(stream).GetSheet("WR3PR_210201093308-B");
                Assert.NotNull(sheet);
                for (int i = 0; i < Information.GetLength(0); i++)
                {
                    Assert.Equal(Information[i, 0], sheet.GetRow(i).GetCell(0).StringCellValue);
                    Assert.Equal(Information[i, 1], sheet.GetRow(i).GetCell(1).StringCellValue);
                }
                return sheet;
            }
        }

        [Theory]
        [InlineData("xlsx")]
        [InlineData("xls")]
        public void WriteTo_WritesTheSampleWorkbook(string extension)
        {
            // A fresh Guid name keeps the two theory cases, and any earlier run, from sharing a
            // file, and the extension decides which writer is called.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "." + extension);
            if (extension == "xlsx")
            {
                new example_Excel().Write_to_xlsx(path);
            }
            else
            {
                new example_Excel().Write_to_xls(path);
            }

            ISheet sheet = ReadSheet(path);
            // The file goes once it has been read, so a failed data check below leaves nothing
            // behind in the temp folder.
            File.Delete(path);
            string[] header = new string[] { "Date", "Time", "Wind Speed", "Temperature", "Atmospheric Pressure" };
            for (int c = 0; c < header.Length; c++)
            {
                // The column header sits on row 9, and rows 7 and 8 between the information block
                // and the header are not checked.
                Assert.Equal(header[c], sheet.GetRow(9).GetCell(c).StringCellValue);
            }
            for (int i = 10; i < 20; i++)
            {
                IRow row = sheet.GetRow(i);
                // Row i carries second i of the same minute, so row 10 is 13:15:10 and row 19 is
                // 13:15:19; the date and the time columns both hold the full value.
                DateTime time = new DateTime(2021, 1, 20, 13, 15, i);
                Assert.Equal(time, row.GetCell(0).DateCellValue);
                Assert.Equal(time, row.GetCell(1).DateCellValue);
                Assert.Equal(20.1, row.GetCell(2).NumericCellValue);
                Assert.Equal(30.2, row.GetCell(3).NumericCellValue);
                Assert.Equal(1012, row.GetCell(4).NumericCellValue);
            }
        }
        [Fact]
        public void WriteExcel_xlsx_WritesTheSampleInItsFormats()
        {
            // WriteExcel_xlsx takes no path and writes into the current directory, so the test
            // points that at an empty folder and puts it back in the finally block.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                // Leaves an XSSF workbook in the shared Iworkbook, as a sample written before does.
                new example_Excel().Write_to_xlsx(Path.Combine(folder, "before.xlsx"));
                new example_Excel().WriteExcel_xlsx();
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }

            // Only the sample's own file ends in -B.xlsx, so before.xlsx does not match and Single
            // fails if the writer saves no file or more than one.
            ISheet sheet = ReadSheet(Directory.GetFiles(folder, "*-B.xlsx").Single());
            Directory.Delete(folder, true);
            // The first three entries double as the format strings expected on the date columns,
            // so header[c] is compared with each cell's style as well.
            string[] header = new string[] { "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd", "HH:mm:ss", "Wind Speed", "Temperature", "Atmospheric Pressure" };
            double[] values = new double[] { 20.1, 30.2, 1012 };
            for (int c = 0; c < header.Length; c++)
            {
                Assert.Equal(header[c], sheet.GetRow(9).GetCell(c).StringCellValue);
            }
            for (int i = 10; i < 20; i++)
            {
                IRow row = sheet.GetRow(i);
                for (int c = 0; c < 3; c++)
                {
                    Assert.Equal(new DateTime(2021, 1, 20, 13, 15, i), row.GetCell(c).DateCellValue);
                    Assert.Equal(header[c], row.GetCell(c).CellStyle.GetDataFormatString());
                }
                for (int c = 3; c < 6; c++)
                {
                    Assert.Equal(values[c - 3], row.GetCell(c).NumericCellValue);
                    // The value columns keep the built-in General format, unlike the three date
                    // columns.
                    Assert.Equal("General", row.GetCell(c).CellStyle.GetDataFormatString());
                }
            }
        }
    }
}
