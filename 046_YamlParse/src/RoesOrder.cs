/*
 * Holds flat order fields as public strings with no logic: order number, customer and shipping
 * names, contact and address details, comment, price totals and shipping method.
 */
namespace YamlParse
{
    public class RoesOrder
    {
        public string OrderNumber;
        public string CustomerFirstName;
        public string CustomerLastName;
        public string CustomerEmail;
        public string CustomerAddress1;
        public string CustomerAddress2;
        public string CustomerPostalCode;
        public string CustomerBillingCity;
        public string CustomerState;
        public string CustomerPhone;
        public string CustomerShippingFirstName;
        public string CustomerShippingLastName;

        public string Comment;
        public string ShoppingCartSubTotal;
        public string ShippingPrice;
        public string TotalTaxes;
        public string ChargedPrice;
        public string ShippingMethod;



        
    }
}
