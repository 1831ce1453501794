/*
 * Copies processor information field by field between the DTO form and the Zendeno form, as
 * extension methods that work in either direction.
 */
namespace Print3dService
{
    internal static class ProcessorConverter
    {
        /// <summary>
        /// Flags is cast from its unsigned value to ProcessorFlags; C# keeps any bits that have no
        /// named member.
        /// </summary>
        public static Zendeno.ProcessorInformation Convert(this ProcessorInformationDto processorInformation)
        {
            return new Zendeno.ProcessorInformation
            {
                Id = processorInformation.Id,
                CategoryId = processorInformation.CategoryId,
                DisplayName = processorInformation.DisplayName,
                InputFormatId = processorInformation.InputFormatId,
                OutputFormatId = processorInformation.OutputFormatId,
                Description = processorInformation.Description,
                Flags = (Zendeno.ProcessorFlags)processorInformation.Flags
            };
        }

        /// <summary>
        /// The reverse mapping casts the enum back to uint, so a round trip keeps every field and
        /// every flag bit.
        /// </summary>
        public static ProcessorInformationDto Convert(this Zendeno.ProcessorInformation processorInformation)
        {
            return new ProcessorInformationDto
            {
                Id = processorInformation.Id,
                CategoryId = processorInformation.CategoryId,
                DisplayName = processorInformation.DisplayName,
                InputFormatId = processorInformation.InputFormatId,
                OutputFormatId = processorInformation.OutputFormatId,
                Description = processorInformation.Description,
                Flags = (uint)processorInformation.Flags
            };
        }
    }
}
