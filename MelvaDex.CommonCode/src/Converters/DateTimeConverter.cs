using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelvaDex.CommonCode.Converters
{
    /// <summary>
    /// Formats a DateTime (or DateTimeOffset, or a date string) for display. The first flag set
    /// picks the format; with none set the date and time are shown, e.g. "01 Jul 2025 08:00".
    /// </summary>
    public class DateTimeConverter : IValueConverter
    {
        #region Properties

        /// <summary>e.g. "08:00".</summary>
        public bool ShowOnlyTime { get; set; }

        /// <summary>e.g. "Tue".</summary>
        public bool ShowOnlyDayOfWeek { get; set; }

        /// <summary>e.g. "01/07/25".</summary>
        public bool ShowOnlyDateComponentWithTwoDigitYear { get; set; }

        /// <summary>e.g. "Tue 01 Jul".</summary>
        public bool ShowCustomFullItineraryDateTime { get; set; }

        /// <summary>e.g. "01 Jul 2025".</summary>
        public bool ShowOnlyDateComponent { get; set; }

        /// <summary>e.g. "01 Jul 2025 08:00", hours always two digits on the 24-hour clock.</summary>
        public bool ShowTwoDigitHoursOnTwentyFourHourScale { get; set; }

        #endregion

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime dateTime;
            switch (value)
            {
                case DateTime date:
                    dateTime = date;
                    break;
                case DateTimeOffset dateTimeOffset:
                    dateTime = dateTimeOffset.DateTime;
                    break;
                case string text when DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed):
                    dateTime = parsed;
                    break;
                default:
                    return null;
            }

            return dateTime.ToString(this.GetFormat(), culture ?? CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        private string GetFormat()
        {
            if (this.ShowOnlyTime)
                return "HH:mm";
            if (this.ShowOnlyDayOfWeek)
                return "ddd";
            if (this.ShowOnlyDateComponentWithTwoDigitYear)
                return "dd/MM/yy";
            if (this.ShowCustomFullItineraryDateTime)
                return "ddd dd MMM";
            if (this.ShowOnlyDateComponent)
                return "dd MMM yyyy";
            return "dd MMM yyyy HH:mm";
        }
    }
}
