/*
 * Holds a processing task's input and outputs. Output writes to the intermediate batch when one is
 * given and to the final batch otherwise. Dispose deletes only the intermediate batch, so the
 * final output survives.
 */
using System;

namespace Print3dService
{
	internal sealed class JobTaskProcessContext : IDisposable
	{
		private readonly IFileBatch _intermediateOutput;

		public JobTaskProcessContext(IFileBatch input, IFileBatch intermediateOutput, IFileBatch finalOutput)
		{
			Input = input;
			_intermediateOutput = intermediateOutput;
			FinalOutput = finalOutput;
		}

		public void Dispose()
		{
			_intermediateOutput?.Delete();
		}

		public IFileBatch Input { get; }
		public IFileBatch FinalOutput { get; }
		public IFileBatch Output => _intermediateOutput ?? FinalOutput;
		public bool AlreadyProcessed { get; set; }
		public string UploadId { get; set; }
		public bool NoPrint { get; set; }
	}
}
