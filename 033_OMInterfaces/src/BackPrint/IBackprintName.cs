/*
 * Read-only contract for the display labels of backprint fields, so callers can get each label
 * from any implementation.
 */
namespace OMInterfaces.BackPrint
	{
	public interface IBackprintName
		{
		string Customername { get; }
		string Labname { get; }
		string Ordernumber { get; }
		string Imagename { get; }
		string Productname { get; }
		string Companyname { get; }
		string Businessname { get; }
		string Date { get;}
		string Customtext { get; }
		string PhotoDate { get; }
		string Blank { get;}
		}
	}
