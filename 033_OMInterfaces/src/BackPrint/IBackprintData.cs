using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace OMInterfaces.BackPrint
	{
	/// <summary>
	/// Reads the backprint of one output.
	/// </summary>
	public interface IBackprintData
		{
		BackprintSetting GetBackprints(Guid id);

		BackPrintLineData1 BackprintLineSettings(Guid id);
		}

	/// <summary>
	/// The stored set of backprints.
	/// </summary>
	public interface IBackprintsSetData
		{
		Task<BackprintSetting> AddBackprintAsync(Guid id, string name, bool line1Enabled, bool line2Enabled, byte line1Value, byte line2Value, string bpLine1AText, string bpLine1BText, string bpLine2AText, string bpLine2BText, string dateFormat, string customText);

		bool DeleteBackprint(Guid id);

		Task<List<BackprintSetting>> GetBackprints();
		}
	}
