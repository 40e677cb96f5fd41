/*
 * Drives a device over a serial port at 115200 baud, 8N1, in one of two exchanges: a firmware
 * update that sends a loaded image as 64-byte packets, and a data download that requests logged
 * sections and decodes their records, which are then written to Excel files through NPOI. The
 * field mUartFunc decides how OnDataReceived reads each reply. CheckSum and TmpSendData hold the
 * last packet sent, so a reply can be checked against it and the packet resent. In a download,
 * each parsed reply sends the next command, so the device's answers drive the flow until the end
 * reply starts the export. The port menu is rebuilt when Windows reports a device arriving or
 * being removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Windows.Media.Imaging;
using WR3PR.Dialog;
using System.Text;
using WR3PR.backup;
using System.Threading.Tasks;

namespace WR3PR
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        enum UPD_Stat
        {
            RUN, Stop
        }

        /// <summary>
        /// Selects how OnDataReceived treats incoming bytes: None discards them, FWUpd runs the
        /// firmware handshake, and DataDL parses download replies.
        /// </summary>
        enum UartFunc
        {
            None, FWUpd, DataDL,
        }
        private static example_Excel testExcel = new example_Excel();
        /// <summary>
        /// Header of the section being downloaded, parsed from the section reply; a new instance is
        /// made for each section.
        /// </summary>
        private static DataSection mDataSection = new DataSection();
        /// <summary>
        /// Record being decoded; a new instance is made for each record so every dictionary entry
        /// is a separate object.
        /// </summary>
        private static LogDataPacket mLogDataPacket = new LogDataPacket();

        /// <summary>
        /// Pairs one section header with its decoded records; replaced for each section and stored
        /// in mDownloadDataList when the section is complete.
        /// </summary>
        private static DL_List mDL_List = new DL_List();

        private UartFunc mUartFunc = UartFunc.None;
        private Dictionary<int, DataSection> mDataSectionList = new Dictionary<int, DataSection>();
        /// <summary>
        /// Records of the current section, keyed by absolute record index (packet number × 3 +
        /// position in packet).
        /// </summary>
        private Dictionary<int, LogDataPacket> mLogDataPacketList = new Dictionary<int, LogDataPacket>();

        /// <summary>
        /// Completed sections keyed by section index. ExportToExcel walks the keys 0..Count-1 and
        /// writes one file per section, so the keys must run without gaps from 0.
        /// </summary>
        private Dictionary<int, DL_List> mDownloadDataList = new Dictionary<int, DL_List>();

        /// <summary>
        /// Number of sections the device reported in its download-start reply.
        /// </summary>
        private static int DL_LSC = 0;
        /// <summary>
        /// Index of the section being downloaded; it is also the key under which that section is
        /// stored.
        /// </summary>
        private static int DLI = 0;
        /// <summary>
        /// Reset when a download starts; the packet handler reads its own local value of the same
        /// name from each reply.
        /// </summary>
        private static int DLN = 0;
        /// <summary>
        /// Packets needed for the current section, three records each, rounded up.
        /// </summary>
        private static int PacketCount = 0;
        private UPD_Stat mUPD_Stat = UPD_Stat.Stop;
        /// <summary>
        /// Workbook created by SelectExportTarget and created again for each section in
        /// ExportToExcel.
        /// </summary>
        static IWorkbook Excel_Iworkbook;
        ISheet InfoSheet;
        private static readonly string Format_Str_yyMMddHHmmss = "yyMMddHHmmss"; // yyMMddHHmmss
        IRow SheetRow;

        /// <summary>
        /// Firmware image from LoadFileBT_Click. Its first 44 bytes travel in the header packet and
        /// the rest in 52-byte chunks.
        /// </summary>
        private byte[] McuBinFile = new byte[] { };

        // Different device change values
        public const int WM_DEVICECHANGE = 0x0219;
        /// <summary>
        /// DeviceChanged acts on only two of these values, arrival and remove-complete.
        /// </summary>
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_CONFIGCHANGECANCELED = 0x0019;
        public const int DBT_CONFIGCHANGED = 0x0018;
        public const int DBT_CUSTOMEVENT = 0x8006;
        public const int DBT_DEVICEQUERYREMOVE = 0x8001;
        public const int DBT_DEVICEQUERYREMOVEFAILED = 0x8002;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        public const int DBT_DEVICEREMOVEPENDING = 0x8003;
        public const int DBT_DEVICETYPESPECIFIC = 0x8005;
        public const int DBT_DEVNODES_CHANGED = 0x0007;
        public const int DBT_QUERYCHANGECONFIG = 0x0017;
        public const int DBT_USERDEFINED = 0xFFFF;

        // Generic constant values
        public const uint GENERIC_READ = 0x80000000;
        public const int GENERIC_WRITE = 0x40000000;
        public const int FILE_SHARE_READ = 0x00000001;
        public const int FILE_SHARE_WRITE = 0x00000002;
        public const int IOCTL_STORAGE_EJECT_MEDIA = 0x2d4808;

        private string panfu = "";
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, BestFitMapping = false)]
        static extern long GetVolumeInformation(
            string PathName,
            StringBuilder VolumeNameBuffer,
            UInt32 VolumeNameSize,
            ref UInt32 VolumeSerialNumber,
            ref UInt32 MaximumComponentLength,
            ref UInt32 FileSystemFlags,
            StringBuilder FileSystemNameBuffer,
            UInt32 FileSystemNameSize);
        /// <summary>
        /// Window-procedure hook installed in Window_Loaded. For WM_DEVICECHANGE arrival or removal
        /// it reads the port names again and rebuilds the menu. It returns zero and leaves handled
        /// unset, so the message still reaches the normal handling.
        /// </summary>
        private IntPtr DeviceChanged(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {

            if (msg == WM_DEVICECHANGE)
            {
                switch (wParam.ToInt32())
                {
                    // == check for device insertion ==
                    case DBT_DEVICEARRIVAL:
                        ports = System.IO.Ports.SerialPort.GetPortNames();
                        ShowComportMenu();
                        break;

                    // == check for media removal ==
                    case DBT_DEVICEREMOVECOMPLETE:
                        ports = System.IO.Ports.SerialPort.GetPortNames();
                        ShowComportMenu();
                        break;
                }

            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Filled when the window is constructed. It is refreshed by DeviceChanged and then
        /// replaced by ShowComportMenu with its upper-cased list.
        /// </summary>
        public string[] ports = SerialPort.GetPortNames();

        /// <summary>
        /// Last packet written, kept so ReSendFunc can send it again. The firmware steps store
        /// 64-byte packets here; WriteDLCmd stores its 16-byte command.
        /// </summary>
        private byte[] TmpSendData = new byte[64];
        /// <summary>
        /// Receive buffer for one reply. OnDataReceived replaces it with a fresh 64-byte array when
        /// a new reply begins.
        /// </summary>
        byte[] buffer = new byte[12];


        /// <summary>
        /// Resends made in a row; reset when a firmware reply's checksum matches, and after the
        /// third resend an error is shown.
        /// </summary>
        private byte ReCount = 0;
        /// <summary>
        /// Sum of the bytes of the last packet sent. Firmware replies must echo it in bytes 0..3,
        /// least significant byte first.
        /// </summary>
        private int CheckSum = 0;
        /// <summary>
        /// Bytes of the current reply gathered so far; zero means the next event starts a new
        /// reply.
        /// </summary>
        private int receivedCount = 0;

        /// <summary>
        /// Logging interval in seconds, chosen by byte 14 of a section reply.
        /// </summary>
        private static int[] Intervals = new int[] { 2, 5, 10, 60, 300, 600, 3600, 0 };
        /// <summary>
        /// Unit names chosen by bytes 15, 16 and 17 of a section reply; each table is indexed only
        /// after the range check in OnDataReceived.
        /// </summary>
        private static string[] WindSpeedUnits = new string[] { "m/s", "km/hr", "MPH", "knots" };
        private static string[] TemperatureUnits = new string[] { "deg C", "deg F" };
        private static string[] PressureUnits = new string[] { "hPa", "mmHg", "bar", "" };

        /// <summary>
        /// Factor applied to the raw wind-speed field, chosen by the same index as the wind-speed
        /// unit name.
        /// </summary>
        private static double[] WindSpeedUnitsChange = new double[] { 0.2777779996395111, 1.0, 0.6213709712028503, 0.5399569869041443 };
        /// <summary>
        /// Has three entries while PressureUnits has four, so the range check in OnDataReceived
        /// rejects pressure index 3.
        /// </summary>
        private static double[] PressureUnitsChange = new double[] { 1.0, 0.75, 0.0010000000474974513 };
        /// <summary>
        /// Factors picked from the tables for the current section and applied to each of its
        /// records as they are decoded.
        /// </summary>
        private static double SectionWindSpeedChange;
        private static double SectionPressureChange;

        /// <summary>
        /// Kept as a field so ExportToExcel can read the SelectedPath chosen earlier in
        /// SelectExportTarget.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog mFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();

        /// <summary>
        /// Number of firmware steps for the loaded image, set in LoadFileBT_Click and compared
        /// against the step each reply reports.
        /// </summary>
        static int TotalStep = 0;

        /// <summary>
        /// "xlsx" or "xls", set by SelectExportTarget; ExportToExcel uses it to pick the workbook
        /// class and the file extension.
        /// </summary>
        static string ExportExtension = "";
        static SerialPort _serialPort;


        /// <summary>
        /// The Debug region stores one fixed section header and 20 records of random digit strings
        /// as entry 0 of mDownloadDataList. This lets Save export something before any download;
        /// Download_BT_Click clears it.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            #region Debug
            mDL_List = new DL_List();
            mDL_List.DL_DataSection = new DataSection() {
                LogInterval = 1,
                PressureUnit = "hPa",
                RXSN = "asd321",
                SpeedUnit = "hpa",
                StartAddress = 1,
                StartTime = "2021/02/02 18:30:00",
                TemperatureUnit = "°C",
                TXSN = "123asdv54fv",
            };
            var chars = "0123456789";
            var random = new Random();
            var result = new string[11];
            StringBuilder _StringBuilder = new StringBuilder();
            mDL_List.DataList = new Dictionary<int, LogDataPacket>();
            for (int i = 0; i < 20; i++)
            {
                // Fills the eleven fields of one record, each with a string of five random digits.
                for (int k = 0; k < 11; k++)
                {
                    // The builder is reused, so it must be emptied before each new string.
                    _StringBuilder.Clear();
                    for (int j = 0; j < 5; j++)
                    {
                        _StringBuilder.Append(chars[random.Next(0, chars.Length)]);
                    }
                    result[k] = _StringBuilder.ToString();
                }
                mDL_List.DataList.Add(i, new LogDataPacket()
                {
                    Year = result[0],
                    Month = result[1],
                    MeterName = result[2],
                    SN_Channel = result[3],
                    Pressure = result[4],
                    WindSpeed = result[5],
                    Temperature = result[6],
                    Humidity = result[7],
                    LowBatt = result[8],
                    Countup = result[9],
                    Weathercock = result[10],
                });
            }
            mDownloadDataList.Add(0, mDL_List);
            #endregion
        }

        /// <summary>
        /// Rebuilds the port menu as one top item, headed by the Tag (the open port's name, or
        /// blank), with one child item for each port name.
        /// </summary>
        private void ShowComportMenu()
        {

            SerialPortMenu.Items.Clear();
            List<string> relist = new List<string>();

            // Copies each name in upper case. The repeat check compares the name as received
            // against the upper-cased copies already stored.
            foreach (string port in ports)
            {
                if (!relist.Contains(port))
                {
                    relist.Add(port.ToUpper());
                }
            }
            // When the port exists but is closed, the Tag is cleared so the top item no longer
            // shows a port name.
            if (_serialPort != null)
            {
                if (!_serialPort.IsOpen)
                {
                    SerialPortMenu.Tag = "";
                }
            }


            MenuItem mySerialPortItem = new MenuItem();
            mySerialPortItem.BorderBrush = Brushes.Black;
            mySerialPortItem.Width = 165;
            mySerialPortItem.Height = 25;

            mySerialPortItem.Header = SerialPortMenu.Tag;

            mySerialPortItem.Name = "SerialPortItem";
            // Relative pack URI to the icon stored as a resource in this assembly.
            mySerialPortItem.Icon = new Image { Source = new BitmapImage(new Uri(@" / " + typeof(MainWindow).Assembly.GetName().Name + ";component/draw/DownIcon.png", UriKind.Relative)) };

            ports = relist.ToArray();
            foreach (string port in ports)
            {
                Console.WriteLine(port);
                // Stops at the first name not starting with "COM", so any names after it get no
                // menu item either.
                if (!port.ToUpper().StartsWith("COM"))
                {
                    break;
                }
                MenuItem myportitem = new MenuItem();
                myportitem.Width = 162;
                // Each child routes to ComPortMenu_Onclick, which uses the item's header as the
                // port name.
                myportitem.Click += new RoutedEventHandler(ComPortMenu_Onclick);
                myportitem.Header = port;
                mySerialPortItem.Items.Add(myportitem);
            }
            SerialPortMenu.Items.Add(mySerialPortItem);
        }

        /// <summary>
        /// Shows the chosen name on the top item and disposes of any earlier port. It then opens
        /// the new port at 115200 baud, 8N1, with OnDataReceived attached. An IOException disposes
        /// of the port, but the Tag is still set to its name. Update is enabled only when a
        /// firmware path has been loaded.
        /// </summary>
        private void ComPortMenu_Onclick(Object sender, RoutedEventArgs e)
        {
            MenuItem CurrentMenuItem = (MenuItem)sender;
            ((MenuItem)SerialPortMenu.Items.GetItemAt(0)).Header = CurrentMenuItem.Header;
            if (_serialPort != null)
            {
                _serialPort.Dispose();
            }
            _serialPort = new SerialPort(CurrentMenuItem.Header.ToString());
            if (_serialPort.PortName.ToLower().StartsWith("com"))
            {
                _serialPort.BaudRate = 115200;
                _serialPort.Parity = Parity.None;
                _serialPort.DataBits = 8;
                _serialPort.StopBits = StopBits.One;
                _serialPort.DataReceived += new SerialDataReceivedEventHandler(OnDataReceived);

                try
                {
                    _serialPort.Open();
                }
                catch (IOException err)
                {
                    Console.WriteLine(err.Message);
                    _serialPort.Dispose();
                }
                SerialPortMenu.Tag = _serialPort.PortName.ToUpper();
                if (FilePathTB.Text != "")
                {
                    UpdateBT.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Starts the firmware handshake with a 64-byte packet: byte 0 is 0xA4, bytes 4 and 8 are
        /// 1, and the rest are zero. CheckSum is set to their sum, 0xA4 + 1 + 1 = 0xA6. A matching
        /// reply therefore starts A6 00 00 00, which is also the byte-0 test used for step 1 in
        /// OnDataReceived.
        /// </summary>
        private void UpdateBT_Click(object sender, RoutedEventArgs e)
        {
            if (_serialPort != null && _serialPort.IsOpen)
            {
                mUartFunc = UartFunc.FWUpd;
                Progress.Value = 0;
                byte[] FirstFWUPDCmd = new byte[64];
                FirstFWUPDCmd[0] = 0xA4;
                FirstFWUPDCmd[4] = 0x01;
                FirstFWUPDCmd[8] = 0x01;
                CheckSum = 0xA4 + 2;
                _serialPort.Write(FirstFWUPDCmd, 0, 64);
                TmpSendData = FirstFWUPDCmd;
            }
            else
            {
                if (MessageBox.Show(this.FindResource("SerialPortDisconnect").ToString(), this.FindResource("Str_Error").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                {
                    Progress.Value = 0;
                }
            }
        }

        /// <summary>
        /// Loads the whole firmware file into McuBinFile and enables Update. Only
        /// FileNotFoundException is caught.
        /// </summary>
        private void LoadFileBT_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog myOpenDialog = new Microsoft.Win32.OpenFileDialog();
            if (myOpenDialog.ShowDialog() == true)
            {
                FilePathTB.Text = myOpenDialog.FileName;
                if (SerialPortMenu != null)
                {
                    UpdateBT.IsEnabled = true;
                }

                try
                {
                    using (FileStream fs = new FileStream(myOpenDialog.FileName, FileMode.Open, FileAccess.Read))
                    {
                        byte[] myFileData = new byte[fs.Length];
                        int len = (int)fs.Length;

                        int result = 0;
                        int pos = 0;
                        // Read may return fewer bytes than asked, so it loops until the file is
                        // read or Read returns zero.
                        while (len > 0)
                        {
                            result = fs.Read(myFileData, pos, len);
                            if (result == 0) break;
                            pos += result;
                            len -= result;
                        }
                        McuBinFile = myFileData;
                        myFileData = null;
                        // One step for the 44-byte header plus one per 52-byte chunk of the rest.
                        // For a 200-byte file, 156 / 52 = 3 with remainder 0, giving 3 + 1 = 4
                        // steps. For a 201-byte file, 157 / 52 = 3 with remainder 1, giving 3 + 2
                        // = 5 steps, the last carrying 1 byte.
                        TotalStep = (((pos - 44) / 52) + ((pos - 44) % 52 > 0 ? 2 : 1));
                    }
                }
                catch (FileNotFoundException err)
                {
                    Console.WriteLine(err.Message);
                }
            }
        }

        /// <summary>
        /// The HwndSource exists only once the window is loaded, so the device-change hook is added
        /// here rather than in the constructor. The first menu is built here too.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                source.AddHook(DeviceChanged);
            }

            Progress.Value = 0;
            ShowComportMenu();
        }

        /// <summary>
        /// SerialPort raises DataReceived on a worker thread, so progress and dialogs are pushed to
        /// the UI through Dispatcher.Invoke. Firmware replies are handled and return early;
        /// download replies fall through to the parsing after the switch.
        /// </summary>
        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort mSerialPort = sender as SerialPort;
            if (mUartFunc == UartFunc.None)
            {
                mSerialPort.DiscardInBuffer();
                return;
            }

            // A reply split across events is gathered in the same buffer; a download reply gives
            // its length in byte 1.
            if (receivedCount == 0)
            {
                // A fresh buffer is made only at the start of a reply, so the pieces of a split
                // reply collect in order.
                buffer = new byte[64];
            }
            // Reads no more than the room left, so a reply never runs past the 64-byte buffer.
            int count = Math.Min(mSerialPort.BytesToRead, buffer.Length - receivedCount);
            mSerialPort.Read(buffer, receivedCount, count);
            receivedCount += count;
            // Waits for at least 12 bytes. In download mode it also waits for the length given in
            // byte 1; for example, a section reply declares 0x26, so it waits for 38 bytes.
            if (receivedCount < 12 || (mUartFunc == UartFunc.DataDL && receivedCount < buffer[1]))
            {
                return;
            }
            // Reset before parsing so the next event begins a new reply.
            receivedCount = 0;
            string strr = "";
            for (int i = 0; i < buffer.Length; i++)
            {
                strr += String.Format("{0:X}", buffer[i]) + ",";
            }
            Console.WriteLine("Mcu Res: " + strr);
            switch (mUartFunc)
            {
                case UartFunc.FWUpd:
                    if (buffer.Length == 64)
                    {
                        // Check CheckSum
                        if (CheckSum == ((buffer[3] << 24 | buffer[2] << 16 | buffer[1] << 8 | buffer[0])))
                        {
                            ReCount = 0;
                            // Byte 11 is the device status: 0 continues, 1 and 2 stop the update
                            // with a message, and anything else resends.
                            byte Result = buffer[11];
                            switch (Result)
                            {
                                case 0x00:
                                    // The device's counter in bytes 4..7 is halved to get the
                                    // step. Each packet sent for step s carries s × 2 + 1: the
                                    // first packet carries 1 and the header packet 3.
                                    int Step = (buffer[7] << 24 | buffer[6] << 16 | buffer[5] << 8 | buffer[4]) / 2;
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        Progress.Value = (float)Step / TotalStep * 100;
                                    }
                                    );
                                    Console.WriteLine(Step + " / " + TotalStep);
                                    if (buffer[0] == 0xA6 && Step == 1)
                                    {
                                        // Header packet: command 0xA0, counter 3, file size in
                                        // bytes 12..15 least significant first, and the first 44
                                        // file bytes in bytes 16..59. A 201-byte file gives C9 00
                                        // 00 00.
                                        byte[] SecondFWUPDCmd = new byte[64];
                                        SecondFWUPDCmd[0] = 0xA0;
                                        SecondFWUPDCmd[4] = 0x03;
                                        int FILE_SIZE = McuBinFile.Length;
                                        SecondFWUPDCmd[15] = (byte)((FILE_SIZE & 0xFF000000) >> 24);
                                        SecondFWUPDCmd[14] = (byte)((FILE_SIZE & 0x00FF0000) >> 16);
                                        SecondFWUPDCmd[13] = (byte)((FILE_SIZE & 0x0000FF00) >> 8);
                                        SecondFWUPDCmd[12] = (byte)((FILE_SIZE & 0x000000FF));
                                        // A file shorter than 44 bytes makes this copy throw.
                                        for (int i = 0; i < 44; i++)
                                        {
                                            SecondFWUPDCmd[i + 16] = McuBinFile[i];
                                        }
                                        TmpSendData = SecondFWUPDCmd;
                                        // The checksum covers all 64 bytes and is recomputed
                                        // before writing, so the next reply is checked against
                                        // this packet.
                                        CheckSum = 0;
                                        for (int i = 0; i < 64; i++)
                                        {
                                            CheckSum += TmpSendData[i];
                                        }
                                        Thread.Sleep(10);
                                        _serialPort.Write(TmpSendData, 0, 64);
                                    }
                                    else if (Step >= 2 && Step < TotalStep)
                                    {
                                        // Data packet for chunk Step − 2. It carries counter Step
                                        // × 2 + 1 in bytes 4..7 and 52 file bytes from offset 44 +
                                        // 52 × (Step − 2) in bytes 8..59. For Step 3 that is
                                        // counter 7 and offset 96.
                                        byte[] RNFWUPDCmd = new byte[64];
                                        RNFWUPDCmd[7] = (byte)((((Step * 2) + 1) & 0xFF000000) >> 24);
                                        RNFWUPDCmd[6] = (byte)(((Step * 2) + 1 & 0x00FF0000) >> 16);
                                        RNFWUPDCmd[5] = (byte)((((Step * 2) + 1) & 0x0000FF00) >> 8);
                                        RNFWUPDCmd[4] = (byte)(((Step * 2) + 1) & 0x000000FF);
                                        for (int i = 0; i < 52; i++)
                                        {
                                            RNFWUPDCmd[i + 8] = McuBinFile[i + (44 + (52 * (Step - 2)))];
                                        }
                                        TmpSendData = RNFWUPDCmd;
                                        CheckSum = 0;
                                        for (int i = 0; i < 64; i++)
                                        {
                                            CheckSum += TmpSendData[i];
                                        }
                                        Thread.Sleep(10);
                                        _serialPort.Write(TmpSendData, 0, 64);
                                    }
                                    else if (Step == TotalStep)
                                    {

                                        // Last chunk. The packet starts as all 0xFF so unused
                                        // space stays 0xFF; bytes 0..3 are zeroed after the
                                        // counter is written.
                                        byte[] Final_FW_Packet = Enumerable.Repeat((byte)(0xFF), 64).ToArray();
                                        Final_FW_Packet[7] = (byte)((((Step * 2) + 1) & 0xFF000000) >> 24);
                                        Final_FW_Packet[6] = (byte)(((Step * 2) + 1 & 0x00FF0000) >> 16);
                                        Final_FW_Packet[5] = (byte)((((Step * 2) + 1) & 0x0000FF00) >> 8);
                                        Final_FW_Packet[4] = (byte)(((Step * 2) + 1) & 0x000000FF);
                                        for (int i = 0; i < 4; i++)
                                        {
                                            Final_FW_Packet[i] = 0x00;
                                        }
                                        // A remainder of zero means the last chunk is full, so 52
                                        // bytes are copied instead of none.
                                        int Surplus = (McuBinFile.Length - 44) % 52;
                                        if (Surplus == 0)
                                        {
                                            Surplus = 52;
                                        }
                                        for (int i = 0; i < Surplus; i++)
                                        {
                                            Final_FW_Packet[i + 8] = McuBinFile[i + (44 + (52 * (Step - 2)))];
                                        }
                                        TmpSendData = Final_FW_Packet;
                                        CheckSum = 0;
                                        // Here the checksum covers only the first 60 bytes,
                                        // leaving out the final four 0xFF bytes.
                                        for (int i = 0; i < 64 - 4; i++)
                                        {
                                            CheckSum += TmpSendData[i];
                                        }
                                        Thread.Sleep(10);
                                        _serialPort.Write(TmpSendData, 0, 64);
                                    }
                                    else if (Step - TotalStep == 1)
                                    {
                                        // The mode is set to None before the closing all-0xFF
                                        // packet is written, so any later reply is discarded
                                        // instead of being parsed as another step.
                                        mUartFunc = UartFunc.None;
                                        byte[] FinalCmd = Enumerable.Repeat((byte)(0xFF), 64).ToArray();
                                        TmpSendData = FinalCmd;
                                        _serialPort.Write(FinalCmd, 0, 64);
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            if (MessageBox.Show(this.FindResource("Str_Finish").ToString(), this.FindResource("Str_Update").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                                            {
                                                Progress.Value = 0;
                                            }
                                        }
                                        );
                                    }


                                    break;
                                case 0x01:
                                    // Show Wrnning window
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        // Stops the update so further replies are discarded, then
                                        // reports that the device could not parse the packet.
                                        mUartFunc = UartFunc.None;
                                        MessageBox.Show(this.FindResource("MCU_Packet_Analysis_Fail").ToString(), this.FindResource("Str_Error").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                                    }
                                    );

                                    break;
                                case 0x02:
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        mUartFunc = UartFunc.None;
                                        MessageBox.Show(this.FindResource("MCU_FwUpd_Restart").ToString(), this.FindResource("Str_Error").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                                        Progress.Value = 0;
                                    }
                                    );
                                    break;
                                default:
                                    ReSendFunc();
                                    break;
                            }

                        }
                        else
                        {
                            ReSendFunc();
                        }
                    }
                    else
                    {
                        ReSendFunc();
                    }


                    // Firmware replies end here and never reach the download parsing below.
                    return;
                case UartFunc.DataDL:
                    break;


            }
            /// DL - 資料下載功能
            /// 2 段解析，第一 為資料下截區間描述，第二 為下載資料
            /// MCU 的資料大小 為 16byte;
            /// 區間資料描述封包 < = > 區間遠端資料
            /// 3筆 < = > 48byte
            /// 遠端資料 第1個Data 的相對地址 < = > 封包第一筆動資料的位置
            if (buffer[0] == 0x3E && buffer[1] == 0x10 && buffer[2] == 0x54 && buffer[3] == 0x31) // ReCMD - 資料下載開始指示
            {
                // Status byte 8 is 0 on success; bytes 4..7, least significant first, give the
                // section count. If the user cancels the export dialog, no command is sent and the
                // mode stays DataDL.
                if (buffer[8] == 0x00)
                {
                    DL_LSC = (buffer[7] << 24 | buffer[6] << 16 | buffer[5] << 8 | buffer[4]);
                    if (DL_LSC == 0)
                    {
                        MessageBox.Show(this.FindResource("Str_NoData").ToString(), this.FindResource("Str_Error").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        if (SelectExportTarget())
                        {
                            // Command 2 requests the header of section 0.
                            WriteDLCmd(0x02, 0x00, 0x00);
                        }
                    }
                    );


                }
                else if (buffer[8] == 0x01)
                {
                    // Status 1 aborts the download and resets the progress bar.
                    this.Dispatcher.Invoke(() =>
                    {
                        mUartFunc = UartFunc.None;
                        MessageBox.Show(this.FindResource("DL_ERR_AN1").ToString(), this.FindResource("Str_Error").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                        Progress.Value = 0;
                    }
                    );
                    return;
                }
            }
            else if (buffer[0] == 0x3E && buffer[1] == 0x26 && buffer[2] == 0x54 && buffer[3] == 0x32) // RECMD - 區間資料下截
            {
                // Checks that the interval and unit index bytes fall inside every table they
                // select from before any lookup; a bad index aborts the download.
                if (buffer[14] >= Intervals.Length
                    || buffer[15] >= WindSpeedUnits.Length || buffer[15] >= WindSpeedUnitsChange.Length
                    || buffer[16] >= TemperatureUnits.Length
                    || buffer[17] >= PressureUnits.Length || buffer[17] >= PressureUnitsChange.Length)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        mUartFunc = UartFunc.None;
                        MessageBox.Show(this.FindResource("DL_ERR_AN1").ToString(), this.FindResource("Str_Error").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                        Progress.Value = 0;
                    }
                    );
                    return;
                }
                // 取得 Section 資料
                mDataSection = new DataSection();
                // Start time from bytes 4..9 read as two-digit decimals for year through second,
                // with "20" put in front of the year.
                mDataSection.StartTime = String.Format("20{0:D2}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", buffer[4], buffer[5], buffer[6], buffer[7], buffer[8], buffer[9]);
                // Bytes 10..13 read as one big-endian number through a hex string. For example, 00
                // 00 01 2C gives "0000012C", which is 300.
                mDataSection.StartAddress = Convert.ToInt32(String.Format("{0:X2}{1:X2}{2:X2}{3:X2}", buffer[10], buffer[11], buffer[12], buffer[13]), 16);
                mDataSection.LogInterval = Intervals[buffer[14]];
                mDataSection.SpeedUnit = WindSpeedUnits[buffer[15]];
                mDataSection.TemperatureUnit = TemperatureUnits[buffer[16]];
                mDataSection.PressureUnit = PressureUnits[buffer[17]];
                SectionWindSpeedChange = WindSpeedUnitsChange[buffer[15]];
                SectionPressureChange = PressureUnitsChange[buffer[17]];
                mDataSection.EndCondition = String.Format("{0:D2}", buffer[18]);
                mDataSection.EndAddress = Convert.ToInt32(String.Format("{0:X2}{1:X2}{2:X2}{3:X2}", buffer[19], buffer[20], buffer[21], buffer[22]), 16);
                // Two two-digit numbers, two ASCII characters, then two more two-digit numbers.
                // TXSN is built from bytes 23..28 and RXSN from bytes 29..34; SensorAddress
                // repeats bytes 27 and 28.
                mDataSection.TXSN = String.Format("{0:D2}{1:D2}{2}{3}{4:D2}{5:D2}", buffer[23], buffer[24], Convert.ToChar(buffer[25]), Convert.ToChar(buffer[26]), buffer[27], buffer[28]);
                mDataSection.RXSN = String.Format("{0:D2}{1:D2}{2}{3}{4:D2}{5:D2}", buffer[29], buffer[30], Convert.ToChar(buffer[31]), Convert.ToChar(buffer[32]), buffer[33], buffer[34]);
                mDataSection.SensorAddress = String.Format("{0:D2}{1:D2}", buffer[27], buffer[28]);
                // Number of records in the section. Start 300 and end 309 give 10.
                mDataSection.DataSize = Math.Abs(mDataSection.StartAddress - mDataSection.EndAddress) + 1;

                mDL_List = new DL_List();
                mLogDataPacketList = new Dictionary<int, LogDataPacket>();
                mDL_List.DL_DataSection = mDataSection;

                // Command 3 requests packet 0 of this section. PacketCount is set just after, from
                // DataSize rounded up to whole packets: 10 records give 4 packets.
                WriteDLCmd(0x03, DLI, 0x00000000);
                PacketCount = (mDataSection.DataSize / 3);
                if ((mDataSection.DataSize % 3) > 0)
                {
                    PacketCount++;
                }
            }
            else if (buffer[0] == 0x3E && buffer[1] == 0x3F && buffer[3] == 0x33) // RECMD - 下載區間資料
            {
                // The wire numbers are big-endian, so they are reversed to be read by BitConverter
                // on a little-endian host; bytes 8..11 then hold the packet number.
                Array.Reverse(buffer, 4, 4);
                Array.Reverse(buffer, 8, 4);
                int DLN = BitConverter.ToInt32(buffer, 8);
                int Offset = 0;
                // A packet holds up to three 16-byte records starting at byte 12. The loop stops
                // at DataSize, so for 10 records the last packet (number 3) yields only index 9.
                for (int i = 0; i < 3; i++)
                {
                    if (mDataSection.DataSize - (DLN * 3 + i) < 1)
                    {
                        break;
                    }
                    Offset = i * 16;
                    mLogDataPacket = new LogDataPacket();
                    int result = 0;
                    for (int r = 0; r < 16; r++)
                    {
                        if (buffer[12 + Offset + r] == 0x00)
                        {
                            result++;
                        }
                    }
                    // A record of sixteen zero bytes is marked TimeOut in temperature, pressure
                    // and wind speed; its other fields are not set.
                    if (result == 16)
                    {
                        mLogDataPacket.Temperature = "TimeOut";
                        mLogDataPacket.Pressure = "TimeOut";
                        mLogDataPacket.WindSpeed = "TimeOut";
                    }
                    else
                    {
                        // First 4 bytes as 32 bits: bits 0–6 are years after 2000, bits 7–10 the
                        // month, and bits 11–15 and 16–20 two letters (value + 64, so 1 becomes
                        // 'A'). Bits 21–24 multiplied by bits 25–31 give SN_Channel.
                        string X = Convert.ToString((buffer[12 + Offset] << 24 | buffer[13 + Offset] << 16 | buffer[14 + Offset] << 8 | buffer[15 + Offset]), 2).PadLeft(32, '0');
                        mLogDataPacket.Year = (2000 + Convert.ToInt32(X.Substring(0, 7), 2)).ToString();
                        mLogDataPacket.Month = Convert.ToInt32(X.Substring(7, 4), 2).ToString();
                        mLogDataPacket.MeterName = Convert.ToChar(Convert.ToInt32(X.Substring(11, 5), 2) + 64) + Convert.ToChar(Convert.ToInt32(X.Substring(16, 5), 2) + 64).ToString();
                        mLogDataPacket.SN_Channel = (Convert.ToInt32(X.Substring(21, 4), 2) * Convert.ToInt32(X.Substring(25, 7), 2)).ToString();
                        string Y = Convert.ToString((buffer[16 + Offset] << 16 | buffer[17 + Offset] << 8 | buffer[18 + Offset]), 2).PadLeft(24, '0');
                        // The first 12 bits are raw pressure times the section factor, shown with
                        // one decimal and then with ".0" removed, so a raw 1013 with factor 1.0
                        // gives "1013". The last 12 bits are humidity.
                        mLogDataPacket.Pressure = string.Format("{0:0.0}", (Convert.ToInt32(Y.Substring(0, 12), 2) * SectionPressureChange)).Replace(".0", "");
                        mLogDataPacket.Humidity = Convert.ToInt32(Y.Substring(12, 12), 2).ToString();
                        string Z = Convert.ToString((buffer[19 + Offset] << 16 | buffer[20 + Offset] << 8 | buffer[21 + Offset]), 2).PadLeft(24, '0');
                        // The first 12 bits hold temperature. For deg F the result is (raw − 300)
                        // / 10; otherwise it is (raw − 620) / 1.8 / 10. A raw 920 gives 62.0 in
                        // deg F and 16.7 otherwise.
                        if (mDataSection.TemperatureUnit == "deg F")
                        {
                            mLogDataPacket.Temperature = string.Format("{0:0.0}", Convert.ToDouble((Convert.ToInt32(Z.Substring(0, 12), 2) - 300)) / 10);
                        }
                        else
                        {
                            mLogDataPacket.Temperature = string.Format("{0:0.0}", (Convert.ToInt32(Z.Substring(0, 12), 2) - 620) / 1.8 / 10);
                        }

                        // The last 12 bits are raw wind speed times the section factor, divided by
                        // 10: a raw 100 with factor 1.0 gives "10.0".
                        mLogDataPacket.WindSpeed = string.Format("{0:0.0}", Convert.ToInt32(Z.Substring(12, 12), 2) * SectionWindSpeedChange / 10);
                        // The last two bytes read are 3 bits of low-battery, 3 bits of count and
                        // 10 bits of vane value; bytes 12..15 of the record are not read.
                        string S = Convert.ToString((buffer[22 + Offset] << 8 | buffer[23 + Offset]), 2).PadLeft(16, '0');
                        mLogDataPacket.LowBatt = Convert.ToInt32(S.Substring(0, 3), 2).ToString();
                        mLogDataPacket.Countup = Convert.ToInt32(S.Substring(3, 3), 2).ToString();
                        mLogDataPacket.Weathercock = Convert.ToInt32(S.Substring(6, 10), 2).ToString();
                        mLogDataPacket.SerialNumber = mLogDataPacket.Year + mLogDataPacket.Month +
                        mLogDataPacket.MeterName + mLogDataPacket.SN_Channel;
                    }


                    // Key is the absolute record index; a repeated packet number makes Add throw.
                    mLogDataPacketList.Add((DLN * 3 + i), mLogDataPacket);
                    this.Dispatcher.Invoke(() =>
                    {
                        Progress.Value = ((DLN * 3) + i) / (float)mDataSection.DataSize * 100;
                        ProgressTB.Text = "Section:" + (DLI + 1) + "/" + DL_LSC + ", Data:" + ((DLN * 3) + i) + "/" + mDataSection.DataSize;
                    }
                    );
                }
                // True only for the last packet (number PacketCount − 1). The section is stored,
                // and then either the next section's header (command 2) or exit (command 4) is
                // requested. Otherwise packet DLN + 1 is requested. With 4 packets, numbers 0–2
                // ask for the next packet and 3 finishes.
                if (PacketCount - DLN <= 1)
                {
                    mDL_List.DataList = mLogDataPacketList;
                    // Each section index is added once; adding an index already present would
                    // throw.
                    mDownloadDataList.Add(DLI, mDL_List);
                    if (DL_LSC - DLI > 1)
                    {
                        DLI++;
                        WriteDLCmd(0x02, DLI, 0x00000000);
                    }
                    else
                    {
                        WriteDLCmd(0x04, 0x00000000, 0x00000000); // Exit Command
                    }
                }
                else
                {
                    WriteDLCmd(0x03, DLI, DLN + 1);
                }

            }
            else if (buffer[0] == 0x3E && buffer[1] == 0x10 && buffer[2] == 0x54 && buffer[3] == 0x34) // RECMD - 資料下載結束
            {
                this.Dispatcher.Invoke(() =>
                {
                    Progress.Value = 0;
                    ProgressTB.Text = "";
                }
                );
                mUartFunc = UartFunc.None;
                ExportToExcel();
            }
        }

        /// <summary>
        /// Builds a 64-bit integer with the string's last character as the most significant bit and
        /// its first as the least, then reads those bits as an IEEE double.
        /// </summary>
        private double BinaryToDouble(string bstr)
        {
            Int64 result = 0;
            for (int i = bstr.Length - 1; i >= 0; --i)
            {
                result = (result << 1) + (bstr[i] - '0');
            }
            return BitConverter.ToDouble(BitConverter.GetBytes(result), 0);
        }

        /// <summary>
        /// Builds a 16-byte command: 23 10 54, then 0x30 + Step (1 start, 2 section header, 3 data
        /// packet, 4 exit), then DLI and DLN big-endian, byte 12 zero, byte 13 checksum, and CR LF.
        /// Replies echo 0x30 + Step in byte 3.
        /// </summary>
        private void WriteDLCmd(int Step, int DLI, int DLN)
        {
            byte[] BytedLI = BitConverter.GetBytes(DLI);
            if (BitConverter.IsLittleEndian) Array.Reverse(BytedLI);
            byte[] BytedLN = BitConverter.GetBytes(DLN);
            if (BitConverter.IsLittleEndian) Array.Reverse(BytedLN);
            byte[] WriteCmd = new byte[] { 0x23, 0x10, 0x54, (byte)(0x30 + Step), BytedLI[0], BytedLI[1], BytedLI[2], BytedLI[3], BytedLN[0], BytedLN[1], BytedLN[2], BytedLN[3], 0x00, 0x00, 0x0D, 0x0A };
            CheckSum = 0;
            string str = "";
            // Byte 13 takes the byte-wrapped sum of bytes 0..12. For Step 1 with zero arguments:
            // 0x23 + 0x10 + 0x54 + 0x31 = 0xB8.
            for (int i = 0; i < WriteCmd.Length - 3; i++)
            {
                WriteCmd[13] += WriteCmd[i];
                CheckSum += WriteCmd[i];
                str += String.Format("{0:X}", WriteCmd[i]) + ",";
            }
            _serialPort.Write(WriteCmd, 0, WriteCmd.Length);
            Console.WriteLine("Write Cmd" + str);
            TmpSendData = WriteCmd;
        }

        /// <summary>
        /// Sends TmpSendData again up to three times, recomputing CheckSum over 64 bytes each time.
        /// The fourth failure shows the restart message and resets the count, but leaves mUartFunc
        /// as it is.
        /// </summary>
        private void ReSendFunc()
        {
            if (ReCount < 3)
            {
                CheckSum = 0;
                for (int i = 0; i < 64; i++)
                {
                    CheckSum += TmpSendData[i];
                }
                _serialPort.Write(TmpSendData, 0, 64);
                ReCount++;
            }
            else
            {
                // 建立視窗提醒韌體更新錯誤
                ReCount = 0;
                this.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(this.FindResource("MCU_FwUpd_Restart").ToString(), this.FindResource("Str_Error").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                    Progress.Value = 0;
                }
                            );
            }
        }

        /// <summary>
        /// Removes the workbook's first sheet.
        /// </summary>
        private void SheetClear()
        {
            Excel_Iworkbook.RemoveSheetAt(0);
        }
        /// <summary>
        /// Exports whatever sections are in mDownloadDataList, including the seeded debug section
        /// if no download has replaced it.
        /// </summary>
        private void Save_BT_Click(object sender, RoutedEventArgs e)
        {
            if (SelectExportTarget())
            {
                ExportToExcel();
            }
        }

        /// <summary>
        /// Asks for the export folder and the Excel type, for the download and for Save alike;
        /// false when either dialog is cancelled.
        /// </summary>
        /// <returns></returns>
        private bool SelectExportTarget()
        {
            // A dialog result other than the three named choices still returns true, leaving
            // ExportExtension as it was.
            mFolderBrowserDialog.Description = this.FindResource("FolderSelect").ToString();
            if (mFolderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The choices are offered as xlsx, xls and Cancel.
                DefMessageBox.ExcelChoiceRes _M_ExcelChoiceRes = new WR3PR.Dialog.DefMessageBox().ShowExcelExtension(this.FindResource("ExportToExcel").ToString(), this.FindResource("ChoiceExcelType").ToString(), new string[] { "xlsx", "xls", "Cancel", } );
                switch (_M_ExcelChoiceRes)
                {
                    case DefMessageBox.ExcelChoiceRes.xlsx:
                        Excel_Iworkbook = new XSSFWorkbook();
                        ExportExtension = "xlsx";
                        break;
                    case DefMessageBox.ExcelChoiceRes.xls:
                        Excel_Iworkbook = new HSSFWorkbook();
                        ExportExtension = "xls";
                        break;
                    case DefMessageBox.ExcelChoiceRes.Cancel:
                        return false;
                    default:
                        break;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Writes one file per stored section, each with a new workbook of the chosen type and a
        /// sheet named "WR3PR". Rows 0–7 hold section details, row 10 the column headings, and row
        /// 11 onward one record each. The finish message is shown once after all files are written.
        /// </summary>
        private void ExportToExcel()
        {
            if (mDownloadDataList.Count > 0)
            {
                for (int DLI = 0; DLI < mDownloadDataList.Count; DLI++)
                {
                    if (ExportExtension == "xlsx")
                    {
                        Excel_Iworkbook = new XSSFWorkbook();
                    }
                    else if (ExportExtension == "xls")
                    {
                        Excel_Iworkbook = new HSSFWorkbook();
                    }
                    Excel_Iworkbook.CreateSheet("WR3PR");
                    InfoSheet = Excel_Iworkbook.GetSheet("WR3PR");

                    ICellStyle cellstyle_dt1 = Excel_Iworkbook.CreateCellStyle();
                    ICellStyle cellstyle_dt2 = Excel_Iworkbook.CreateCellStyle();
                    ICellStyle cellstyle_dt3 = Excel_Iworkbook.CreateCellStyle();
                    ICellStyle cellstyle_dt4 = Excel_Iworkbook.CreateCellStyle();
                    ICellStyle cellstyle_dt5 = Excel_Iworkbook.CreateCellStyle();
                    ICellStyle cellstyle_dt6 = Excel_Iworkbook.CreateCellStyle();
                    ICreationHelper creationHelper = Excel_Iworkbook.GetCreationHelper();


                    cellstyle_dt1.DataFormat = creationHelper.CreateDataFormat().GetFormat("DD/MM/YY HH:mm");
                    cellstyle_dt2.DataFormat = creationHelper.CreateDataFormat().GetFormat("yyyy/MM/dd");
                    cellstyle_dt3.DataFormat = creationHelper.CreateDataFormat().GetFormat("HH:mm:ss");
                    cellstyle_dt4.DataFormat = creationHelper.CreateDataFormat().GetFormat("0.0");
                    cellstyle_dt5.DataFormat = creationHelper.CreateDataFormat().GetFormat("0");
                    cellstyle_dt6.DataFormat = creationHelper.CreateDataFormat().GetFormat("G");

                    // Every row used, plus 20 spare, is created with ten cells first, so the
                    // GetRow and GetCell calls below return existing objects.
                    for (int i = 0; i < mDownloadDataList[DLI].DataList.Count + 20; i++)
                    {
                        InfoSheet.CreateRow(i);
                        SheetRow = InfoSheet.GetRow(i);

                        SheetRow.CreateCell(0);
                        SheetRow.CreateCell(1);
                        SheetRow.CreateCell(2);
                        SheetRow.CreateCell(3);
                        SheetRow.CreateCell(4);
                        SheetRow.CreateCell(5);
                        SheetRow.CreateCell(6);
                        SheetRow.CreateCell(7);
                        SheetRow.CreateCell(8);
                        SheetRow.CreateCell(9);

                    }
                    // Widths are in 1/256 of a character: 80 × 80 = 6400 is 25 characters and 60 ×
                    // 64 = 3840 is 15.
                    InfoSheet.SetColumnWidth(0, 80 * 80);
                    InfoSheet.SetColumnWidth(1, 60 * 64);
                    InfoSheet.SetColumnWidth(2, 40 * 64);
                    InfoSheet.SetColumnWidth(3, 48 * 64);
                    InfoSheet.SetColumnWidth(4, 48 * 64);
                    InfoSheet.SetColumnWidth(5, 88 * 64);
                    SheetRow = InfoSheet.GetRow(0);
                    SheetRow.GetCell(0).SetCellValue("Start Time");
                    SheetRow.GetCell(1).SetCellValue(mDownloadDataList[DLI].DL_DataSection.StartTime);
                    SheetRow = InfoSheet.GetRow(1);
                    SheetRow.GetCell(0).SetCellValue("Logging Interval");
                    SheetRow.GetCell(1).SetCellValue(mDownloadDataList[DLI].DL_DataSection.LogInterval + " Seconds");
                    SheetRow = InfoSheet.GetRow(2);
                    SheetRow.GetCell(0).SetCellValue("Wind Speed" + "Unit");
                    SheetRow.GetCell(1).SetCellValue(mDownloadDataList[DLI].DL_DataSection.SpeedUnit);
                    SheetRow = InfoSheet.GetRow(3);
                    SheetRow.GetCell(0).SetCellValue("Temperature" + " Unit");
                    SheetRow.GetCell(1).SetCellValue(mDownloadDataList[DLI].DL_DataSection.TemperatureUnit);
                    SheetRow = InfoSheet.GetRow(4);
                    SheetRow.GetCell(0).SetCellValue("Atmospheric Pressure" + "Unit");
                    SheetRow.GetCell(1).SetCellValue(mDownloadDataList[DLI].DL_DataSection.PressureUnit);
                    SheetRow = InfoSheet.GetRow(5);
                    SheetRow.GetCell(0).SetCellValue("Sensor Address");
                    SheetRow.GetCell(1).SetCellValue(mDownloadDataList[DLI].DL_DataSection.SensorAddress);
                    SheetRow = InfoSheet.GetRow(6);
                    SheetRow.GetCell(0).SetCellValue("WR3PTX" + " SN");
                    SheetRow.GetCell(1).SetCellValue(mDownloadDataList[DLI].DL_DataSection.TXSN);
                    SheetRow = InfoSheet.GetRow(7);
                    SheetRow.GetCell(0).SetCellValue("WR3PRX" + " SN");
                    SheetRow.GetCell(1).SetCellValue(mDownloadDataList[DLI].DL_DataSection.RXSN);

                    SheetRow = InfoSheet.GetRow(10);
                    SheetRow.GetCell(0).SetCellValue("Date");
                    SheetRow.GetCell(1).SetCellValue("Time");
                    SheetRow.GetCell(2).SetCellValue("Wind Speed");
                    SheetRow.GetCell(3).SetCellValue("Temperature");
                    SheetRow.GetCell(4).SetCellValue("Atmospheric Pressure");

                    for (int i = 11; i < mDownloadDataList[DLI].DataList.Count + 11; i++)
                    {
                        SheetRow = InfoSheet.GetRow(i);

                        // Each record's time is the section start plus its position times the
                        // interval. With a 60-second interval, row 13 is 120 seconds after the
                        // start.
                        DateTime _Date = DateTime.Parse(mDownloadDataList[DLI].DL_DataSection.StartTime).AddSeconds((i - 11) * mDownloadDataList[DLI].DL_DataSection.LogInterval);


                        // Both cells hold the same DateTime; the styles show date and time in
                        // column 0 and only the time in column 1.
                        SheetRow.GetCell(0).SetCellValue(_Date);
                        SheetRow.GetCell(1).SetCellValue(_Date);
                        SheetRow.GetCell(2).SetCellValue(mDownloadDataList[DLI].DataList[i - 11].WindSpeed);
                        SheetRow.GetCell(3).SetCellValue(mDownloadDataList[DLI].DataList[i - 11].Temperature);
                        SheetRow.GetCell(4).SetCellValue(mDownloadDataList[DLI].DataList[i - 11].Pressure);

                        SheetRow.GetCell(0).CellStyle = cellstyle_dt1;
                        SheetRow.GetCell(1).CellStyle = cellstyle_dt3;
                        SheetRow.GetCell(2).CellStyle = cellstyle_dt4;
                        SheetRow.GetCell(3).CellStyle = cellstyle_dt4;
                        SheetRow.GetCell(4).CellStyle = cellstyle_dt4;

                    }

                    // Removing '/', ':' and spaces turns "yyyy/MM/dd HH:mm:ss" into
                    // "yyyyMMddHHmmss", and dropping two characters leaves "yyMMddHHmmss".
                    // Sections with the same start time go to the same name, and FileMode.Create
                    // overwrites the earlier file.
                    String _path = mDownloadDataList[DLI].DL_DataSection.StartTime.Replace("/", "");
                    _path = _path.Replace(":", "");
                    _path = _path.Replace(" ", "");
                    _path = _path.Substring(2, _path.Length - 2);
                    FileStream f_stream = new FileStream(mFolderBrowserDialog.SelectedPath + "\\" + _path + "." + ExportExtension, FileMode.Create);

                    Excel_Iworkbook.Write(f_stream);
                    Excel_Iworkbook.Close();
                    f_stream.Close();



                }
                // Shown from a pool thread with ServiceNotification instead of through the
                // window's own thread.
                Task.Run(()=> {
                    System.Windows.MessageBox.Show(this.FindResource("Str_Finish").ToString(), this.FindResource("ExportService").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk,MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);
                });
            }
        }

        /// <summary>
        /// Casts the argument to string and passes it to the shared example_Excel instance; a
        /// non-string argument makes the cast throw.
        /// </summary>
        public void ParameterRun(System.Object ms)
        {
            testExcel.Write_to_xlsx((string)ms);
        }
        /// <summary>
        /// Resets all download counters and clears the stored lists, including the seeded debug
        /// section, then sends command 1. The device's start reply begins the chain of requests in
        /// OnDataReceived. receivedCount is reset so a leftover partial reply is not joined to the
        /// new one.
        /// </summary>
        private void Download_BT_Click(object sender, RoutedEventArgs e)
        {
            if (_serialPort != null && _serialPort.IsOpen)
            {
                DLI = 0;
                DLN = 0;
                DL_LSC = 0;
                receivedCount = 0;
                mDataSectionList.Clear();
                mLogDataPacketList.Clear();
                mDownloadDataList.Clear();
                mUartFunc = UartFunc.DataDL;
                WriteDLCmd(0x01, 0x00, 0x00); // Function Command
            }
            else
            {
                if (MessageBox.Show(this.FindResource("SerialPortDisconnect").ToString(), this.FindResource("Str_Error").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                {
                    Progress.Value = 0;
                }
            }
        }
    }
}
