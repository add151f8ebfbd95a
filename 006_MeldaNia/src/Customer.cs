/*
 * Holds a customer's name, company and contact details, which only code in the same assembly can
 * set.
 */
namespace MeldaNia
{
    public class Customer
    {
        public string CustomerName { get; internal set; }
        public string Company { get; internal set; }
        public string Email { get; internal set; }
        public string Address { get; internal set; }
        public string Phone { get; internal set; }
    }
}
