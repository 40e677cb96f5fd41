/*
 * Holds the header values of one export as text: start time, units, end condition, logger address
 * and the two serial numbers. Alongside them sit the integer logging interval and three integer
 * address and size fields.
 */
using System;

namespace WR3PR
{
    /// <summary>
    /// データシートの情報格納先クラス
    /// </summary>
    internal class DataSection
    {
        /// <summary>
        /// 取込開始時刻の格納先
        /// </summary>
        public String StartTime { get; set; }
        /// <summary>
        /// ロガーインターバルの格納先
        /// </summary>
        public int LogInterval { get; set; }
        /// <summary>
        /// 風速の単位
        /// </summary>
        public String SpeedUnit { get; set; }
        /// <summary>
        /// 温度の単位
        /// </summary>
        public String TemperatureUnit { get; set; }
        /// <summary>
        /// 大気圧の単位
        /// </summary>
        public String PressureUnit { get; set; }
        /// <summary>
        /// 最後のデータのExcelデータ行数
        /// </summary>
        public String EndCondition { get; set; }
        /// <summary>
        /// ロガーのアドレス
        /// </summary>
        public String SensorAddress { get; set; }
        /// <summary>
        /// WR3PTXのシリアル番号の格納先
        /// </summary>
        public String TXSN { get; set; }
        /// <summary>
        /// WR3PRXのシリアル番号の格納先
        /// </summary>
        public String RXSN { get; set; }
        /// <summary>
        /// The strings above start as null and these integers as 0 until assigned; the class sets
        /// no defaults and checks no range.
        /// </summary>
        public int StartAddress { get; set; }
        public int EndAddress { get; set; }
        public int DataSize { get; set; }
    }
}
