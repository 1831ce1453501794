// Stand-in: a simulated printer for running the service without hardware (DESIGN.md, "Stand-ins"); not part of the shipped product.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Zendeno;
using Zendeno.Drivers;

namespace SimulatedPrinter
{
    /// <summary>
    /// The driver of the simulated printer: processes input files, keeps uploads and prints them layer by layer.
    /// </summary>
    public sealed class SimulatedDriver : IDriver
    {
        private static readonly Guid PrepareProcessorId = new Guid("F840E3CB-4B5D-4D1E-A5D3-1A69BA9CDCF4");
        private static readonly Guid EstimateProcessorId = new Guid("0F92F769-7AB2-4D28-AA6A-1DA8A6278E42");
        private static readonly Guid PartFilesInputFormat = new Guid("B284B228-B4C6-460A-AEB1-CAAA5E67BA27"); // the print preparation's input: part files, not an AMX platform
        private const string PrintLogName = "PrintLog.xml";
        private const string PrintReportName = "PrintReport.txt";

        private readonly IDriverContext _context;
        private readonly SimulatedDevice _device;

        public SimulatedDriver(IDriverContext context)
        {
            _context = context;
            _device = new SimulatedDevice(context.DeviceId);
        }

        public IEnumerable<ProcessorInformation> Processors => new[]
        {
            new ProcessorInformation
            {
                Id = PrepareProcessorId,
                CategoryId = ProcessorCategory.PrintPreprocessing,
                InputFormatId = PartFilesInputFormat,
                OutputFormatId = ProcessorOutputFormat.AmxPlatform,
                DisplayName = "Simulated print preparation",
                Description = "Copies the input files with a header that counts their lines.",
                Flags = ProcessorFlags.CanUpload
            },
            new ProcessorInformation
            {
                Id = EstimateProcessorId,
                CategoryId = ProcessorCategory.PrintConsumptionEstimations,
                InputFormatId = ProcessorInputFormat.AmxPlatform,
                OutputFormatId = ProcessorOutputFormat.PlatformInformation,
                DisplayName = "Simulated print estimation",
                Description = "Estimates the layers and the duration of printing the input files."
            }
        };

        public void ExecuteOperation(IOperationContext context)
        {
            if (_device.TryExecute(context))
                return;

            if (context is IProcessContext process)
                Process(process);
            else if (context is IUploadContext upload)
                upload.UploadId = _device.Upload(upload.InputDirectory);
            else if (context is IPrintContext print)
            {
                // With one output directory only, the wrapper asks for the print information or the attachments of an earlier print.
                if ((print.InformationOutputDirectory == null) != (print.AttachmentsOutputDirectory == null))
                    WritePrintDetails(print);
                else
                    Print(print);
            }
            else if (context is IProcessRequestContext request)
            {
                string query;
                using (var reader = XmlReader.Create(new StreamReader(request.Request.InputStream, request.Request.ContentEncoding)))
                    query = XElement.Load(reader).Name.LocalName;
                var answer = _device.Answer(query);
                request.Response.ContentEncoding = System.Text.Encoding.UTF8;
                request.Response.OutputStream.Write(answer, 0, answer.Length);
            }
            // The device notifications (added, attached, detached, removed) need no work on a simulated device.

            context.SetComplete();
        }

        private void Process(IProcessContext context)
        {
            var processorIds = context.ProcessorIds.ToList();
            if (processorIds.Contains(PrepareProcessorId))
                SimulatedDevice.CopyFiles(context.InputDirectory, context.OutputDirectory,
                    path => $"; Prepared for the simulated printer: {SimulatedDevice.CountLines(path)} lines\n");
            if (processorIds.Contains(EstimateProcessorId))
            {
                var layers = SimulatedDevice.CountLayers(context.InputDirectory);
                new XElement("PrintEstimate",
                    new XAttribute("layers", layers),
                    new XAttribute("duration", TimeSpan.FromTicks(SimulatedDevice.LayerDuration.Ticks * layers)))
                    .Save(Path.Combine(context.OutputDirectory, "PrintEstimate.xml"));
            }
            context.ThrowIfCancellationRequested();

            if (context is IUploadContext upload)
                upload.UploadId = _device.Upload(context.OutputDirectory);
        }

        private void Print(IPrintContext context)
        {
            var folder = _device.GetUploadFolder(context.UploadId);
            if (!Directory.Exists(folder))
                throw new InvalidOperationException($"The simulated printer has no upload \"{context.UploadId}\".");

            var layers = SimulatedDevice.CountLayers(folder);
            var startTime = DateTime.UtcNow;
            var entries = new List<(DateTime, string, XElement)>();
            _context.Log.Info("Printing upload {0} in {1} layers...", context.UploadId, layers);
            for (var layer = 0; layer <= layers; layer++)
            {
                if (layer > 0)
                    Thread.Sleep(SimulatedDevice.LayerDuration);
                var report = SimulatedDevice.CreatePrintReport(context.UploadId, layer, layers, startTime);
                if (context.IsCancellationRequested)
                {
                    _device.WriteState("Aborted", $"Aborted printing upload {context.UploadId}", report);
                    context.ThrowIfCancellationRequested();
                }
                var printed = layer == layers;
                _device.WriteState(printed ? "Completed" : "Printing", printed ? $"Printed upload {context.UploadId}" : $"Printing layer {layer + 1} of {layers}", report);
                context.ReportProgress(report.ToString(SaveOptions.DisableFormatting));
                if (layer > 0)
                    entries.Add((DateTime.UtcNow, $"Printed layer {layer} of {layers}", report));
            }
            _context.Log.Info("Printed upload {0}.", context.UploadId);

            var printFolder = _device.GetPrintFolder(context.UploadId);
            Directory.CreateDirectory(printFolder);
            SimulatedDevice.CreateLog(entries.ToArray()).Save(Path.Combine(printFolder, PrintLogName));
            File.WriteAllText(Path.Combine(printFolder, PrintReportName),
                $"Upload {context.UploadId}: {layers} layers printed from {startTime:u} to {DateTime.UtcNow:u}.{Environment.NewLine}");
            if (context.InformationOutputDirectory != null)
                WritePrintDetails(context);
        }

        /// <summary>
        /// Writes the print log (the print information) and the print report (an attachment) of a printed upload into the
        /// output directories of the context, and reports them through its events.
        /// </summary>
        private void WritePrintDetails(IPrintContext context)
        {
            var printFolder = _device.GetPrintFolder(context.UploadId);
            if (!Directory.Exists(printFolder))
                throw new InvalidOperationException($"The simulated printer has not printed upload \"{context.UploadId}\".");

            var events = (PrintContextEvents)context;
            if (context.InformationOutputDirectory != null)
            {
                Directory.CreateDirectory(context.InformationOutputDirectory);
                File.Copy(Path.Combine(printFolder, PrintLogName), Path.Combine(context.InformationOutputDirectory, PrintLogName), true);
                events.NotifyInformationStateChanged(new PrintInformationState { Complete = true, Log = File.ReadAllText(Path.Combine(printFolder, PrintLogName)) });
            }
            if (context.AttachmentsOutputDirectory != null)
            {
                Directory.CreateDirectory(context.AttachmentsOutputDirectory);
                File.Copy(Path.Combine(printFolder, PrintReportName), Path.Combine(context.AttachmentsOutputDirectory, PrintReportName), true);
                var log = SimulatedDevice.CreateLog((DateTime.UtcNow, $"Attached {PrintReportName}", null));
                events.NotifyAttachmentsStateChanged(new PrintAttachmentsState { Complete = true, Log = log.ToString(SaveOptions.DisableFormatting) });
            }
        }
    }
}
