/*
 * Event payload for progress reports: percentage, message text and an error flag.
 */
using System;

namespace OMInterfaces.Progress
	{
	public class ProgressEventArgs : EventArgs
		{
		public int Percent;
		public string Message;
		public bool IsError;
		}
	}
