/*
 * Reads fulfillment settings from the ":fulfillment" sub-map of a parsed order: the fulfillment
 * mode, billing and current store, and a list of fulfiller strings.
 */
using System.Collections.Generic;

namespace YamlParse
{
    public class Fulfiller
    {
        readonly Dictionary<dynamic, dynamic> _fulfiller;

        public Fulfiller(Dictionary<dynamic, dynamic> deserialize)
        {
            _fulfiller = GetValues.SubValues(deserialize, ":fulfillment");

        }

        /// <summary>
        /// The mode is compared as an exact, case-sensitive string that includes its leading colon,
        /// so ":Normal" counts as neither mode.
        /// </summary>
        public bool IsNormal => OrderFulfillment == ":normal";
        public bool IsMultiple => OrderFulfillment == ":multiple_fulfillers";

        public string OrderFulfillment => GetValues.GetValueString(_fulfiller, ":order_fulfillment");
        public string BillingStore => GetValues.GetValueString(_fulfiller, ":billing_store");
        public string CurrentStore => GetValues.GetValueString(_fulfiller, ":current_store");


        public List<string> Fulfillers => GetValues.SubValuesListString(_fulfiller, ":fulfillers");

    }
}
