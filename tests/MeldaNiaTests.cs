using System;
using System.Collections.Generic;
using MeldaNia;
using OMPrintInterfaces;
using Xunit;

namespace Tests
{
	// RalrenoOrder and OrderStatusProperty have WPF Brush fields and cannot load under Mono, and
	// copying a JobImage reads its picture with the WPF decoder; these tests run the job side
	// without images.
	public class MeldaNiaTests
	{
		private static RalrenoJob NewJob() =>
			new RalrenoJob(OrderChannelStatus.Ok, "Main Street", "12", "4x6 Glossy",
				new List<JobImage>(), 2, 0, false, null, 6, 4);

		[Fact]
		public void JobAndItsStatusPropertyShareOneState()
		{
			var job = NewJob();
			Assert.Equal(new[] { "Fulfilled by Main Street", "Images: 0, Prints: 2", "6x4\"" },
				job.JobStatusProperty.Details.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));

			job.AddStatusFlag(OrderChannelStatus.MissingImages);
			Assert.Equal(OrderChannelStatus.MissingImages, job.JobStatusProperty.Status);
			Assert.Contains("Images are missing!", job.JobStatusProperty.Details);

			job.JobStatusProperty.isActive = true;
			job.JobStatusProperty.PrintedSuccess = SuccessStatus.Printed;
			Assert.True(job.isActive);
			var copy = new RalrenoJob(job);
			Assert.Equal(SuccessStatus.Printed, copy.JobStatusProperty.PrintedSuccess);
			// A copy without an output (FormatId empty) also gets NoChannel.
			Assert.Equal(OrderChannelStatus.MissingImages | OrderChannelStatus.NoChannel, copy.JobStatusProperty.Status);
			Assert.Same(job, copy.OriginalJob);
		}

		[Fact]
		public void OutputCanBeChosenForASelectedJobThatIsNotPrinting()
		{
			var selected = new SelectedOrderJob();
			var job = NewJob();
			selected.RalrenoJobSelected = job;
			Assert.True(selected.OutputSelectionEnabled);

			job.AddStatusFlag(OrderChannelStatus.Printing);
			selected.UpdateSelectionEnabled();
			Assert.False(selected.OutputSelectionEnabled);

			selected.RalrenoJobSelected = null;
			Assert.False(selected.OutputSelectionEnabled);
		}
	}
}
