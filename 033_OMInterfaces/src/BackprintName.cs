/*
 * Supplies fixed English label text for each backprint field through IBackprintName, with one
 * read-only property per field. No value depends on state or input, so every instance returns the
 * same strings. Callers can show these labels or compare against them, but Blank is the only one
 * in upper case.
 */
namespace OMInterfaces
{
    public class BackprintName : IBackprintName
    {
        public string Customername
        {
            get
            {
                return "Customer name";
            }
        }
        public string Labname
        {
            get
            {
                return "Lab name";
            }
        }  

        public string Ordernumber
        {
            get
            {
                return "Order number";
            }
        }

        public string Imagename
        {
            get
            {
                return "Image name";
            }
        }

        public string Productname
        {
            get
            {
                return "Product name";
            }
        }
        public string Companyname
        {
            get
            {
                return "Company name";
            }
        }
        public string Businessname
        {
            get
            {
                return "Business name";
            }
        }
        public string Date
        {
            get
            {
                return "Date";

            }
        }
        public string Customtext
        {
            get
            {
                return "Custom text";
            }
        }
        public string PhotoDate
        {
            get
            {
                // This label names both date and time, while Date's label is just "Date".
                return "Photo date/time";
            }
        }
        public string Blank
        {
            get
            {
                // Ordinal string comparison with this value is case-sensitive, so "Blank" or
                // "blank" would not match it.
                return "BLANK";
            }
        }
    }
}
