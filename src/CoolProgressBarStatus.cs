/*
 * Holds one snapshot of a progress run (start time, processed and total counts, message text) and
 * derives a percentage and an elapsed-time string from it. Every constructor goes through
 * setProperties, and the two without a text argument then set MsgText to the percentage followed
 * by "%". StringToDateTime reads start times in a given exact format and falls back to the current
 * time. Serialize writes the values as attributes of one status element.
 */
using System;
using System.Linq;
using System.Xml;
using System.Globalization;

namespace CoolServerControl
{
    public class CoolProgressBarStatus
    {
        public DateTime StartTime { get; set; }
        public int TotalCount { get; set; }
        public int ProcessedCount { get; set; }

        //Exception Case , totalcount == 0 : nothing is left to process, so it is 100 percent.
        public double ProcessedPercentage
        {
            // Example: 37 of 120 gives 30.83.
            get
            {
                if (TotalCount == 0) return 100;
                // Rounds to two decimals with midpoints away from zero; a processed count above
                // the total gives more than 100.
                return Math.Round(Convert.ToDouble(ProcessedCount) / TotalCount * 100, 2, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// The Elapsed Time
        /// </summary>
        public TimeSpan ElapsedTime
        {
            get
            {
                // Recomputed from the local clock on every read, so the value keeps growing after
                // construction.
                return DateTime.Now.Subtract(StartTime);
            }
            set { }
        }

        public string ElapsedTimeStr
        {
            get
            {
                // The first part is the whole hours elapsed: 1 day 2 h 3 min 4 s displays as "26:03:04".
                int hours = (int)ElapsedTime.TotalHours;
                // Minutes and seconds are always two digits; hours are padded only below 10, so
                // 125 hours shows as "125".
                return (hours < 10 ? "0" + hours : hours.ToString()) + ":" + (ElapsedTime.Minutes < 10 ? "0" + ElapsedTime.Minutes : ElapsedTime.Minutes.ToString()) + ":" + (ElapsedTime.Seconds < 10 ? "0" + ElapsedTime.Seconds : ElapsedTime.Seconds.ToString());
            }
        }
        public string MsgText { get; set; }

        public string MsgInJson { get; set; }

        public CoolProgressBarStatus() { }

        /// <summary>
        /// An unparseable start string falls back to now, so the elapsed time starts near zero.
        /// </summary>
        public CoolProgressBarStatus(string startTimeStr, string datetimeFormat, int processedCount, int totalCount)
        {
            var startTime = StringToDateTime(startTimeStr, datetimeFormat);
            setProperties(startTime, processedCount, totalCount, "", "");
            // Set after setProperties because the percentage needs both counts assigned; 1 of 4
            // gives "25%".
            MsgText = ProcessedPercentage + "%";
        }

        public CoolProgressBarStatus(string startTimeStr, string datetimeFormat, int processedCount, int totalCount, string text)
        {
            var startTime = StringToDateTime(startTimeStr, datetimeFormat);
            setProperties(startTime, processedCount, totalCount, text, "");
        }

        public CoolProgressBarStatus(DateTime startTime, int processedCount, int totalCount)
        {
            setProperties(startTime, processedCount, totalCount, "", "");
            MsgText = ProcessedPercentage + "%";
        }

        public CoolProgressBarStatus(DateTime startTime, int processedCount, int totalCount, string text)
        {
            setProperties(startTime, processedCount, totalCount, text, "");
        }

        private void setProperties(DateTime startTime, int processedCount, int totalCount, string text, string jsonMsg)
        {
            this.StartTime = startTime;
            this.ProcessedCount = processedCount;
            this.TotalCount = totalCount;
            this.MsgText = text;
            this.MsgInJson = jsonMsg;
        }

        public static DateTime StringToDateTime(string value, string format)
        {
            DateTime result = new DateTime();
     
            // The whole value must match the format exactly; a null provider means the current
            // culture.
            bool isOk = DateTime.TryParseExact(value, format, null, DateTimeStyles.None, out result);
            if (!isOk)
            {
                result = DateTime.Now;
            }

            return result;
        }

        private void AddAttribute(XmlDocument doc,XmlNode node, string name, string value)
        {
            XmlAttribute attribute = doc.CreateAttribute(name);
            attribute.Value = value;
            node.Attributes.Append(attribute);
        }

        public XmlDocument Serialize()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<status></status>");
            // The double is formatted with the current culture, so its decimal separator follows
            // the server's settings.
            AddAttribute(doc, doc.DocumentElement, "percent", ProcessedPercentage.ToString());
            AddAttribute(doc, doc.DocumentElement, "totalCount", TotalCount.ToString());
            AddAttribute(doc, doc.DocumentElement, "processedCount", ProcessedCount.ToString());
                // The text attribute is left out when MsgText is null or empty.
                if (!String.IsNullOrEmpty(MsgText))
                {
                    AddAttribute(doc, doc.DocumentElement, "text", MsgText);
                }

            // Only the time of day is written; the date part of StartTime is dropped.
            AddAttribute(doc, doc.DocumentElement, "starttime", StartTime.ToShortTimeString());
            AddAttribute(doc, doc.DocumentElement, "elapsedtime", ElapsedTimeStr);
            // MsgInJson is null for a status made with the parameterless constructor: it is written as "".
            AddAttribute(doc, doc.DocumentElement, "msgInJson", MsgInJson ?? "");

            return doc;
        }
    }
}
