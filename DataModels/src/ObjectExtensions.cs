using System;
using System.Globalization;

namespace DataModels
{
    public static class ObjectExtensions
    {
        public static string ToStringOrDefault(this object value, string defaultValue = "")
        {
            return value == null ? defaultValue : value.ToString();
        }

        public static string ToSafeDateString(this string value)
        {
            DateTime date;
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            return value;
        }

        public static int ToInt(this string value)
        {
            int result;
            return int.TryParse(value, out result) ? result : 0;
        }
    }
}
