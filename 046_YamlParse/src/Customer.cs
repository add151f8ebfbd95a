/*
 * Wraps one parsed customer map and reads each field on demand through GetValues.GetValueString by
 * its colon-prefixed key, with no caching. Name and Address are built by joining two of those
 * reads with a space.
 */
using System.Collections.Generic;

namespace YamlParse
{
    public class Customer
    {
        /// <summary>
        /// The map is held by reference, so any later change to it shows in every property read.
        /// </summary>
        readonly Dictionary<dynamic, dynamic> _customer;

        public Customer(Dictionary<dynamic, dynamic> customer)
        {
            _customer = customer;
        }

        public string LastName => GetValues.GetValueString(_customer, ":last_name");
        public string FirstName => GetValues.GetValueString(_customer, ":first_name");
        /// <summary>
        /// If FirstName comes back empty or null, the result starts with a space; for example, a
        /// missing first name and "Smith" give " Smith".
        /// </summary>
        public string Name => $"{FirstName} {LastName}";
        public string Address1 => GetValues.GetValueString(_customer, ":address_1");
        public string Address2 => GetValues.GetValueString(_customer, ":address_2");
        /// <summary>
        /// Address2 comes before Address1; for example, "Apt 4" and "12 Main St" give "Apt 4 12
        /// Main St".
        /// </summary>
        public string Address => $"{Address2} {Address1}";
        public string Phone => GetValues.GetValueString(_customer, ":phone");
        public string Email => GetValues.GetValueString(_customer, ":email");
        public string Company => GetValues.GetValueString(_customer, ":company");

        public string State => GetValues.GetValueString(_customer, ":state");
        public string PostalCode => GetValues.GetValueString(_customer, ":postal_code");
        public string ShippingFirstName => GetValues.GetValueString(_customer, ":shipping_first_name");
        public string ShippingLastName => GetValues.GetValueString(_customer, ":shipping_last_name");
        public string ShippingCompany => GetValues.GetValueString(_customer, ":shipping_company");
        public string BillingAddress1 => GetValues.GetValueString(_customer, ":billing_address_1");
        public string BillingAddress2 => GetValues.GetValueString(_customer, ":billing_address_2");
        public string BillingState => GetValues.GetValueString(_customer, ":billing_state");
        public string BillingCountry => GetValues.GetValueString(_customer, ":billing_country");
        public string BillingCity => GetValues.GetValueString(_customer, ":billing_city");

    }
}
