/*
 * Lists the processors available to the selected queue, printing each one's display name, id,
 * optional description and flags. It also names each processor's input format, category and output
 * format ids. FormatId supplies those names by looking each id up among the public fields of the
 * library's id types and then of the three local tables declared here, so ids the library lacks
 * can still be named.
 */
using System;
using System.Linq;
using System.Reflection;
using Nordeno.Linq;
using Zendeno;

namespace Print3dUtil.Commands
{
    internal static class ListProcessors
    {
        /// <summary>
        /// Types are searched in the given order and the first field whose value equals the id
        /// wins, so a library name takes precedence over a local one; with no match the id is
        /// followed by &lt;UNKNOWN&gt;.
        /// </summary>
        private static string FormatId(Guid id, params Type[] types)
        {
            string name = null;
            foreach (var type in types)
            {
                // GetValue(null) reads static fields, and Equals compares the boxed Guid by value.
                name = type.GetFields().FirstOrDefault(f => Equals(f.GetValue(null), id))?.Name;
                if (name != null)
                    break;
            }
            return id + " " + (name ?? "<UNKNOWN>");
        }

        /// <summary>
        /// Local lookup tables in which the field name is the label printed for the matching id.
        /// </summary>
        private static class KnownInputFormat
        {
            public static readonly Guid Complete3MF = new Guid("02E9E3D3-F12C-4BBF-91C8-A12F439B023C");
            public static readonly Guid Metadata3MF = new Guid("B5F55817-7BD9-45A4-8EA1-14EECEBC64D2");
            public static readonly Guid NoneButMine = new Guid("18D0ED85-9406-4139-8B1E-70F0B659BDA4");
        }

        private static class KnownProcessorCategory
        {
            public static readonly Guid AddDocGenProperties = new Guid("A0D5351A-914B-43B6-8848-4946A814E32D");
            public static readonly Guid AutomatedTestJobGenerator = new Guid("50EBB825-B728-498F-B7F0-F82395DDAF7C");
            public static readonly Guid BuildTimeEstimation = new Guid("AF80F04D-D268-49E8-9976-FAD1B9E6A7CF");
            public static readonly Guid ConfigurePartAndPlatform = new Guid("0C516304-75ED-4052-9518-3A3B9467B1F2");
            public static readonly Guid GenerateScaffoldPreview = new Guid("29D3316F-5506-4773-9DE5-F000801C22AF");
            public static readonly Guid GenerateScaffoldPreviewNonBrowsable = new Guid("DE7B5116-D0E0-4C57-851D-17BB6BE33AC9");
            public static readonly Guid GetPreprocessorCapabilities = new Guid("34780D5E-2761-46D2-98EB-BE871654EA70");
            public static readonly Guid MaterialDevelopment = new Guid("917AE218-922A-43E8-A6FB-3B94EB05096E");
            public static readonly Guid PrintTunablePreprocessing = new Guid("274F52E2-DBA1-463D-ACD3-0C25822A68AF");
            public static readonly Guid SceneGeometryValidation = new Guid("B3FE6AA7-69D8-443D-94EA-CB7576F78130");
        }

        private static class KnownOutputFormat
        {
            public static readonly Guid BuildTicket = new Guid("A703A9A3-4B0E-4430-91BB-AAB1F7DF59B8");
            /// <summary>
            /// This reuses the input table's value, so the id is named Complete3MF whether it
            /// appears as an input or an output.
            /// </summary>
            public static readonly Guid Complete3MF = KnownInputFormat.Complete3MF;
            public static readonly Guid MachineInformation = new Guid("6F020902-1802-4151-8805-41EBD229889B");
            public static readonly Guid MachineInformation2019 = new Guid("4E57E2F5-EA57-4DD3-A0D5-FB0C016C30CD");
        }

        public static void Run(CommandContext context)
        {
            var queue = context.Queue;
            queue.Refresh();
            Console.WriteLine($"The list of available processors for \"{queue.Name}\":");
            Console.WriteLine();

            var processors = queue.Processors;
            if (processors.Any())
            {
                var number = 1;
                foreach (var processor in processors)
                {
                    // A blank line separates entries but is not printed before the first one.
                    if (number > 1)
                        Console.WriteLine();
                    Console.WriteLine($"  #{number}. {processor.DisplayName}");
                    Console.WriteLine($"            Id: {processor.Id}");
                    if (!string.IsNullOrEmpty(processor.Description))
                        Console.WriteLine($"   Description: {processor.Description}");
                    Console.WriteLine($"            In: {FormatId(processor.InputFormatId, typeof(ProcessorInputFormat), typeof(KnownInputFormat))}");
                    Console.WriteLine($"      Category: {FormatId(processor.CategoryId, typeof(ProcessorCategory), typeof(KnownProcessorCategory))}");
                    Console.WriteLine($"           Out: {FormatId(processor.OutputFormatId, typeof(ProcessorOutputFormat), typeof(KnownOutputFormat))}");
                    // Flags are printed only when some are set, using the enum's own name
                    // formatting.
                    if (processor.Flags != ProcessorFlags.None)
                        Console.WriteLine($"         Flags: {processor.Flags}");
                    ++number;
                }
            }
            else
                Console.WriteLine("No processors found.");
        }
    }
}
