// Stand-in for the ERP's client library and application server (Shared.Library): the conversions that the service calls.
using System;
using System.Globalization;

namespace Shared.Library
{
    public static class CShared
    {
        public static int ToInt(object value)
        {
            int result;
            return int.TryParse(ToStr(value), NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static decimal ToDecimal(object value)
        {
            decimal result;
            return decimal.TryParse(ToStr(value), NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static string ToStr(object value)
        {
            return value == null || value == DBNull.Value ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static bool ToBool(object value)
        {
            string text = ToStr(value).Trim().ToUpperInvariant();
            return text == "Y" || text == "1" || text == "TRUE";
        }
    }
}
