/*
 * Exercises static helpers in OMInterfaces. MinilabDescription maps an output-type letter to a
 * name. OptionSetter sets and clears MinilabOption bits, where differently named members share
 * bits and PdfOption reuses them. The tests also cover the low-resolution check and folder-name
 * cleaning.
 */
using OMInterfaces;
using OMInterfaces.Enums;
using OMInterfaces.Extensions;
using OMInterfaces.MinilabInterfaces;
using Xunit;
using static OMInterfaces.MinilabInterfaces.MinilabInterfaces;

namespace Tests
{
	public class OMInterfacesTests
	{
		[Fact]
		public void MinilabDescriptionNamesOutputTypesByTheirFirstLetter()
		{
			// The char overload looks up one letter, and the string overload uses the string's
			// first letter.
			Assert.Equal("Kodak DP2", MinilabDescription('2'));
			Assert.Equal("Noritsu Hot Folder", MinilabDescription("Hot"));
			// An unknown letter gives an empty string.
			Assert.Equal("", MinilabDescription('X'));
			// An empty string has no first letter and gives null instead.
			Assert.Null(MinilabDescription(""));
		}

		[Fact]
		public void OptionsSetByTheSetupScreensAreReadByThePrintingCode()
		{
			var option = MinilabOption.None;
			// Several names share bits: setting Hotfolder_enable_trim makes CropWithFlexbit test
			// true, as the asserts below show.
			OptionSetter.SetOption(ref option, MinilabOption.Hotfolder_enable_trim);
			OptionSetter.SetOption(ref option, MinilabOption.Trigger_txt_file_for_orders_completed);
			OptionSetter.SetOption(ref option, MinilabOption.DPOF_VERIFY_PRINTED);
			Assert.True(option.HasFlag(MinilabOption.CropWithFlexbit));
			Assert.True(option.HasFlag(MinilabOption.EnableHotFolderTrigger));
			Assert.True(option.HasFlag(MinilabOption.VerifyPrinted));

			// Removing CropWithFlexbit also clears Hotfolder_enable_trim, because both are the
			// same bit, while TriggerTxt stays set.
			OptionSetter.RemoveOption(ref option, MinilabOption.CropWithFlexbit);
			Assert.False(option.HasFlag(MinilabOption.Hotfolder_enable_trim));
			Assert.True(option.HasFlag(MinilabOption.TriggerTxt));

			// A cast reads the same bits as PdfOption: forceqty tests as UseQuantityOne and
			// collate as EliminateQuantityOnId.
			var pdf = (PdfOption)(MinilabOption.forceqty | MinilabOption.collate);
			Assert.True(pdf.HasFlag(PdfOption.UseQuantityOne));
			Assert.True(pdf.HasFlag(PdfOption.EliminateQuantityOnId));
			Assert.False(pdf.HasFlag(PdfOption.InvertOnEveryOther));
		}

		[Fact]
		public void IsLowResComparesTheLongerSides()
		{
			// The longer sides are 10 in and 3000 px, which is 300 ppi and not below 250, so the
			// image is not low-res and the message stays null.
			Assert.False(StaticLists.IsLowRes(8, 10, 2000, 3000, 250, out var message));
			Assert.Null(message);
			// With the sides swapped, the longer sides are still 10 and 3000, and 300 is below
			// 301, so the message reports 300 ppi with a leading newline.
			Assert.True(StaticLists.IsLowRes(10, 8, 3000, 2000, 301, out message));
			Assert.Equal("\nLow resolution image: 300 ppi", message);
		}

		[Fact]
		public void ValidFolderFilenameDropsInvalidCharacters()
		{
			// The slash is removed and the ends trimmed. With false the space is kept.
			Assert.Equal("Smith Order1", StringExtensions.ValidFolderFilename(" Smith/ Order1 ", false));
			// With true the underscore is removed as well.
			Assert.Equal("ab1", StringExtensions.ValidFolderFilename("a/b_1", true));
			// Null input gives null.
			Assert.Null(StringExtensions.ValidFolderFilename(null, true));
		}
	}
}
