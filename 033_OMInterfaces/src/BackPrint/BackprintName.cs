/*
 * Implements IBackprintName with fixed English display labels, one per backprint field, each
 * returned as a constant string.
 */
namespace OMInterfaces.BackPrint
	{
	public class BackprintName : IBackprintName
		{
		public string Customername => "Customer name";
		public string Labname => "Lab name";
		public string Ordernumber => "Order number";
		public string Imagename => "Image name";
		public string Productname => "Product name";
		public string Companyname => "Company name";
		public string Businessname => "Business name";
		public string Date => "Date";
		public string Customtext => "Custom text";
		public string PhotoDate => "Photo date/time";
		/// <summary>
		/// Blank is the only label written in capitals.
		/// </summary>
		public string Blank => "BLANK";
		}
	}
