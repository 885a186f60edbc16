using System;
using System.Globalization;

namespace NSCalendar
{
    /// <summary>
    /// A date shown in the Gregorian or the Persian calendar.
    /// </summary>
    public class NSDate
    {
        DateTime date;

        public NSDate(DateTime date)
        {
            this.date = date;
        }

        /// <summary>
        /// yyyy/MM/dd in that calendar, or yy/MM/dd when fourDigitYear is false.
        /// </summary>
        public string ToString(NSDateTypes dateType, bool fourDigitYear)
        {
            Calendar calendar = dateType == NSDateTypes.Persian ? (Calendar)new PersianCalendar() : new GregorianCalendar();
            int year = calendar.GetYear(date);
            return (fourDigitYear ? year.ToString("0000") : (year % 100).ToString("00")) + "/"
                + calendar.GetMonth(date).ToString("00") + "/" + calendar.GetDayOfMonth(date).ToString("00");
        }
    }
}
