/*
 * Carries one logger record with every field held as a string, so values stay as text and nothing
 * is parsed or validated here.
 */
using System;

namespace WR3PR
{
    internal class LogDataPacket
    {
        public String Year { get; set; }
        public String Month { get; set; }
        public String MeterName { get; set; }
        public String SN_Channel { get; set; }
        public String Pressure { get; set; }
        public String Humidity { get; set; }
        public String Temperature { get; set; }
        public String WindSpeed { get; set; }
        public String LowBatt { get; set; }
        public String Countup { get; set; }
        public String Weathercock { get; set; }
        public String SerialNumber { get; set; }

        /// <summary>
        /// Sets every field to the empty string, not null, so after Clear no property is null; a
        /// newly created instance has all properties null until Clear or assignment.
        /// </summary>
        public void Clear()
        {
            this.Year = "";
            this.Month = "";
            this.MeterName = "";
            this.SN_Channel = "";
            this.Pressure = "";
            this.Humidity = "";
            this.Temperature = "";
            this.WindSpeed = "";
            this.LowBatt = "";
            this.Countup = "";
            this.Weathercock = "";
            this.SerialNumber = "";
        }
    }
}
