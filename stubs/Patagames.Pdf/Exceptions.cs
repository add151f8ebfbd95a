// Stand-in for Patagames.Pdf.Net.Exceptions.EntryNotFoundException (Pdfium.Net SDK): a page box or
// dictionary entry that the page does not hold.
using System;

namespace Patagames.Pdf.Net.Exceptions
{
	public class EntryNotFoundException : Exception
	{
		public EntryNotFoundException(string message) : base(message)
		{
		}
	}
}
