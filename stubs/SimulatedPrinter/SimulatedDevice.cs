// Stand-in: a simulated printer for running the service without hardware (DESIGN.md, "Stand-ins"); not part of the shipped product.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Zendeno.Drivers;
using KnownSensors = Zendeno.KnownSensors;

namespace SimulatedPrinter
{
    /// <summary>
    /// The simulated device: its uploads and its state are kept in a folder of its own under the driver's working folder
    /// (the temporary folder), which the driver and the monitor share from their hosts as they would share a real printer.
    /// </summary>
    internal sealed class SimulatedDevice
    {
        public const string IdleReport = "<DeviceState status=\"Idle\" description=\"Ready\" />";
        public static readonly TimeSpan LayerDuration = TimeSpan.FromMilliseconds(400);
        private static readonly XNamespace CapabilitiesNamespace = "http://schemas.nordeno.com/BuildProcessor/2016";
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        private readonly string _folder;

        public SimulatedDevice(Guid deviceId)
        {
            _folder = Path.Combine(Path.GetTempPath(), "Zendeno.SimulatedPrinter", deviceId.ToString());
            Directory.CreateDirectory(UploadsFolder);
        }

        private string UploadsFolder => Path.Combine(_folder, "Uploads");

        private string StatePath => Path.Combine(_folder, "State.xml");

        public string GetUploadFolder(string uploadId) => Path.Combine(UploadsFolder, uploadId);

        /// <summary>
        /// Gets the folder of the print details of an upload: its print log (the print information) and its print report (an attachment).
        /// </summary>
        public string GetPrintFolder(string uploadId) => Path.Combine(_folder, "Prints", uploadId);

        /// <summary>
        /// Keeps a copy of the files of <paramref name="sourceFolder"/> on the device and returns their upload identifier.
        /// </summary>
        public string Upload(string sourceFolder)
        {
            var uploadId = Guid.NewGuid().ToString("N");
            CopyFiles(sourceFolder, GetUploadFolder(uploadId), null);
            return uploadId;
        }

        public static void CopyFiles(string sourceFolder, string targetFolder, Func<string, string> header)
        {
            foreach (var source in Directory.EnumerateFiles(sourceFolder, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(targetFolder, source.Substring(sourceFolder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (var output = File.Create(target))
                {
                    var bytes = Utf8.GetBytes(header?.Invoke(source) ?? string.Empty);
                    output.Write(bytes, 0, bytes.Length);
                    using (var input = File.OpenRead(source))
                        input.CopyTo(output);
                }
            }
        }

        public static int CountLines(string path) => File.ReadAllBytes(path).Count(b => b == (byte)'\n');

        /// <summary>
        /// Gets the number of layers the files of a folder print in: one a line, from 1 to 10.
        /// </summary>
        public static int CountLayers(string folder) =>
            Math.Max(1, Math.Min(10, Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).Sum(CountLines)));

        /// <summary>
        /// Reads the device state report; <c>null</c> while the driver is writing it.
        /// </summary>
        public string ReadState()
        {
            if (!File.Exists(StatePath))
                return IdleReport;
            try
            {
                using (var reader = new StreamReader(new FileStream(StatePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete), Utf8))
                {
                    var text = reader.ReadToEnd();
                    XElement.Parse(text);
                    return text;
                }
            }
            catch (Exception e) when (e is IOException || e is System.Xml.XmlException)
            {
                return null;
            }
        }

        public void WriteState(string status, string description, XElement operation)
        {
            var report = new XElement("DeviceState", new XAttribute("status", status), new XAttribute("description", description), operation);
            File.WriteAllText(StatePath, report.ToString(SaveOptions.DisableFormatting), Utf8);
        }

        public static bool IsFinished(string report)
        {
            var status = (string)XElement.Parse(report).Attribute("status");
            return status == "Completed" || status == "Aborted";
        }

        /// <summary>
        /// Creates the report of a print at a layer, in the form of Print3d.Reporting.OperationReport, with the sensor values.
        /// </summary>
        public static XElement CreatePrintReport(string uploadId, int layer, int layers, DateTime startTime)
        {
            var progress = (double)layer / layers;
            XElement Value(string name, object value) => new XElement("Value", new XAttribute("name", name), value);
            return new XElement("Operation",
                new XAttribute("description", $"Printing upload {uploadId}"),
                new XAttribute("progress", progress.ToString("R", CultureInfo.InvariantCulture)),
                Value("UploadId", uploadId),
                Value(KnownSensors.UploadId, uploadId),
                Value(KnownSensors.CurrentLayerIndex, layer),
                Value(KnownSensors.TotalLayers, layers),
                Value(KnownSensors.PrintProgress, Math.Round(progress * 100)),
                Value(KnownSensors.LayerThickness, 0.1),
                Value(KnownSensors.PrintStartTime, startTime),
                Value(KnownSensors.EstimatedPrintEndTime, startTime + TimeSpan.FromTicks(LayerDuration.Ticks * layers)),
                Value("Simulated.NozzleTemperature", 200 + 5 * (layer % 3)));
        }

        /// <summary>
        /// Creates a log (Print3d.Schemas.Log XML) with one entry per message, at its time, and the sensor values of each entry.
        /// </summary>
        public static XElement CreateLog(params (DateTime Time, string Message, XElement Report)[] entries)
        {
            var meters = entries.SelectMany(e => e.Report?.Elements("Value") ?? Enumerable.Empty<XElement>()).Select(v => (string)v.Attribute("name")).Distinct().ToList();
            return new XElement("Log",
                new XElement("Meters", new XAttribute("count", meters.Count), meters.Select(m => new XElement("Meter", new XAttribute("id", m), new XAttribute("name", m), new XAttribute("type", "string")))),
                new XElement("Entries", new XAttribute("count", entries.Length), entries.Select(e => new XElement("Entry",
                    new XAttribute("time", e.Time), new XAttribute("type", "Normal"), new XAttribute("source", "Simulated Printer"),
                    new XElement("message", e.Message),
                    new XElement("Meters", e.Report?.Elements("Value").Select(v => new XElement("Value", new XAttribute("meter", (string)v.Attribute("name")), v.Value)))))));
        }

        /// <summary>
        /// Executes the operations the driver and the monitor share (resource control and custom events); false for others.
        /// </summary>
        public bool TryExecute(IOperationContext context)
        {
            if (context is ControlResourceContext resource)
                ControlResource(resource);
            else if (context is CustomEventContext customEvent)
                customEvent.SetOutputData(new MemoryStream(Answer(customEvent.EventId)));
            else
                return false;
            context.SetComplete();
            return true;
        }

        /// <summary>
        /// Answers the resource actions: "Get" on "Capabilities" (the capability files named by the input parameters, into
        /// the output directory), "Get" on "Device" (status and sensor values), "List" and "Delete" on "Uploads".
        /// </summary>
        private void ControlResource(ControlResourceContext context)
        {
            var parameters = context.InputParameters.ToList();
            switch (context.ResourceName + "/" + context.Action)
            {
                case "Capabilities/Get":
                    foreach (var parameter in parameters.Where(p => p.Name == "CapabilitiesFileName" || p.Name == "PrivateCapabilitiesFileName"))
                    {
                        var root = parameter.Name == "CapabilitiesFileName" ? "DriverCapabilities" : "DriverPrivateCapabilities";
                        new XElement(CapabilitiesNamespace + root,
                            new XElement(CapabilitiesNamespace + "Capabilities", new XAttribute("Id", "Simulated printer"),
                                new XElement(CapabilitiesNamespace + "Capability", new XAttribute("Id", "NoMeshSupport"), new XAttribute("Value", "false"))))
                            .Save(Path.Combine(context.OutputDirectory, parameter.Value));
                    }
                    break;
                case "Device/Get":
                    var state = XElement.Parse(ReadState() ?? IdleReport);
                    context.OutputProperties.Add(new Property { Name = "Status", Value = (string)state.Attribute("status") });
                    foreach (var value in state.Elements("Operation").Elements("Value"))
                        context.OutputProperties.Add(new Property { Name = (string)value.Attribute("name"), Value = value.Value });
                    break;
                case "Uploads/List":
                    foreach (var folder in Directory.EnumerateDirectories(UploadsFolder))
                        context.OutputProperties.Add(new Property { Name = Path.GetFileName(folder), Value = CountLayers(folder).ToString(CultureInfo.InvariantCulture) });
                    break;
                case "Uploads/Delete":
                    foreach (var parameter in parameters.Where(p => p.Name == "UploadId"))
                        Directory.Delete(GetUploadFolder(parameter.Value), true);
                    break;
                default:
                    throw new NotSupportedOperationException($"The simulated printer has no action \"{context.Action}\" on \"{context.ResourceName}\".");
            }
        }

        /// <summary>
        /// Answers a query, a process request's root element name or a custom event's identifier:
        /// "GetDeviceState" (the device state report) or "GetUploads" (the uploads kept with their layer counts).
        /// </summary>
        public byte[] Answer(string query)
        {
            var response = new XElement("Response", new XAttribute("request", query));
            if (query == "GetDeviceState")
                response.Add(XElement.Parse(ReadState() ?? IdleReport));
            else if (query == "GetUploads")
                response.Add(Directory.EnumerateDirectories(UploadsFolder).Select(f => new XElement("Upload", new XAttribute("id", Path.GetFileName(f)), new XAttribute("layers", CountLayers(f)))));
            else
                throw new NotSupportedOperationException($"The simulated printer does not answer \"{query}\".");
            return Utf8.GetBytes(response.ToString(SaveOptions.DisableFormatting));
        }
    }
}
