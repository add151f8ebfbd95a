/*
 * Carries one channel record: its name, description, optional width and height, and option flags,
 * set directly or through the full constructor.
 */
using OMInterfaces.Enums;

namespace OMInterfaces.Channels
	{
	/// <summary>
	/// Channel data for the database
	/// </summary>
	public class ChData
		{
		public string Channel { get; set; }

		public string Description { get; set; }

		public double? Width { get; set; }

		public double? Height { get; set; }

		public CheckOption? Options { get; set; }

		public ChData()
			{
			}

		/// <summary>
		/// Width and height are not nullable here, so this constructor always sets both.
		/// </summary>
		public ChData(string ch, string desc, CheckOption? option, double width, double height)
			{
			Channel = ch;
			Description = desc;
			Options = option;
			Width = width;
			Height = height;
			}
		}
	}
