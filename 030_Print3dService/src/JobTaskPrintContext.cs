/*
 * Carries a print task's input files and upload id, plus settable exceptions for failure and
 * abortion.
 */
using System;

namespace Print3dService
{
	internal sealed class JobTaskPrintContext
	{
		public JobTaskPrintContext(IFileBatch input, string uploadId)
		{
			Input = input;
			UploadId = uploadId;
		}

		public IFileBatch Input { get; }

		public String UploadId { get; }

		public Exception FailureReason { get; set; }

		public Exception AbortionReason { get; set; }
	}
}
