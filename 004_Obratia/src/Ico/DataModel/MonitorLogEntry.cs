/*
 * A log line whose values are fixed at construction; it stamps its local creation time and maps
 * its numeric severity to a display colour.
 */
using System;
using System.Windows.Media;

namespace Obratia.Ico.DataModel
{
    public class MonitorLogEntry
    {
        public MonitorLogEntry(long type, long severitry, String message)
        {
            Time = DateTime.Now;
            Type = type;
            Severity = severitry;
            Message = message;
        }

        private String Message { get; set; }
        private Int64 Severity { get; set; }
        private DateTime Time { get; set; }
        private Int64 Type { get; set; }

        public SolidColorBrush GetSeverityColor()
        {
            SolidColorBrush result = Brushes.White;
            // Lower numbers are more severe: 3 or less, negatives included, gives red, 4 gives
            // yellow, and 5 or more stays white.
            if(Severity <= 3 )
            {
                result = Brushes.Red;
            }
            else if(Severity == 4)
            {
                result = Brushes.Yellow;
            }


            return result;
        }

        public override string ToString()
        {
            // "F" is the current culture's full date and long time pattern; Type and Severity do
            // not appear in the text.
            return Time.ToString("F") + " : " + Message;
        }
    }
}
