/*
 * Wraps the top-level order map and reads the order id, status, comment, payment flag and price
 * strings from it on each access. DateTime assembles the order time from separate year, month,
 * day, hour and minute fields. That time is converted to local time only when the zone field says
 * UTC.
 */
using System.Collections.Generic;

namespace YamlParse
{
    public class Root
    {
        readonly Dictionary<dynamic, dynamic> _deserialize;

        public Root(Dictionary<dynamic, dynamic> deserialize)
        {
            _deserialize = deserialize;
        }

        public string OrderNumber => GetValues.GetValueString(_deserialize, ":id");
        public string OrderStatus => GetValues.GetValueString(_deserialize, ":order_status");
        public string Comment => GetValues.GetValueString(_deserialize, ":comment");
        /// <summary>
        /// TransactionId reads the same ":id" key as OrderNumber, so the two always return the same
        /// text.
        /// </summary>
        public string TransactionId => GetValues.GetValueString(_deserialize, ":id");

        public bool BeenPaid => GetValues.GetBoolValue(_deserialize, ":been_paid");
        public string ChargedPrice => GetValues.GetValueString(_deserialize, ":charged_price");
        public string TotalTaxes => GetValues.GetValueString(_deserialize, ":total_taxes");
        public string SubTotal => GetValues.GetValueString(_deserialize, ":sub_total");

        public System.DateTime DateTime
        {
            get
            {
                string year = GetValues.GetValueString(_deserialize, ":year");
                string month = GetValues.GetValueString(_deserialize, ":month");
                string day = GetValues.GetValueString(_deserialize, ":day");
                string hour = GetValues.GetValueString(_deserialize, ":hour");
                string minute = GetValues.GetValueString(_deserialize, ":minute");
                string zone = GetValues.GetValueString(_deserialize, ":zone");
                System.DateTime result;
                // The "year/month/day hour:minute" text is parsed with the current culture; when
                // parsing fails, result is DateTime.MinValue and is still passed on for
                // conversion.
                System.DateTime.TryParse($"{year}/{month}/{day} {hour}:{minute}", out result);
                return Convert2Local(result, zone);
            }
        }

        private System.DateTime Convert2Local(System.DateTime dt, string zone)
        {
            // Any zone other than UTC, in any letter case, returns the time unchanged; zone must
            // not be null, since Equals is called on it.
            if (!zone.Equals("UTC", System.StringComparison.InvariantCultureIgnoreCase))
            {
                return dt;
            }

            // If ConvertTimeFromUtc throws, the catch returns the unconverted time instead.
            try
            {
                // Get the local time zone
                System.TimeZoneInfo localZone = System.TimeZoneInfo.Local;

                // Convert the UTC time to the local time zone
                return System.TimeZoneInfo.ConvertTimeFromUtc(dt, localZone);
            }
            catch (System.Exception)
            {
                return dt;
            }


        }
    }
}
