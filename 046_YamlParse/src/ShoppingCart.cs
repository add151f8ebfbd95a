/*
 * Wraps a shopping cart map and reads its subtotal and channel as strings on each access; the
 * subtotal is returned as text, not parsed into a number.
 */
using System.Collections.Generic;

namespace YamlParse
{
    public class ShoppingCart
    {
        readonly Dictionary<dynamic, dynamic> _shoppingcart;

        public ShoppingCart(Dictionary<dynamic, dynamic> shoppingcart)
        {
            _shoppingcart = shoppingcart;
        }

        public string SubTotal => GetValues.GetValueString(_shoppingcart, ":sub_total");
        public string Channel => GetValues.GetValueString(_shoppingcart, ":channel");

    }
}
