/*
 * Reads a PE file's headers to find two things: the image's PortableExecutableKinds, taken from
 * the CLR header flags when there is a CLR header, and the names in its export table. The section
 * table is read first into _sections. The CLR header and the export directory are found by
 * relative virtual addresses, and ToFileOffset maps those to file positions through the sections.
 * All work happens in the constructor. A failed signature check, or an address that lies in no
 * section, throws BadImageFormatException.
 */
namespace Print3d.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text;

    /// <summary>
    /// Reads the kind of code and the exported function names of a PE image (a .dll or .exe file).
    /// </summary>
    public sealed class PEImageAnalyzer
    {
        private const int ExportDirectory = 0;
        private const int ClrDirectory = 14;
        /// <summary>
        /// Bit masks tested against the flags word of the CLR header.
        /// </summary>
        private const uint ClrILOnly = 0x1;
        private const uint Clr32BitRequired = 0x2;
        private const uint Clr32BitPreferred = 0x20000;

        // Each section's virtual address, virtual size and file offset.
        private readonly List<Tuple<uint, uint, uint>> _sections = new List<Tuple<uint, uint, uint>>();

        /// <summary>
        /// Initializes a new instance of the PEImageAnalyzer class from the image file.
        /// </summary>
        /// <param name="path">The path to the image file.</param>
        /// <exception cref="BadImageFormatException">The file is not a PE image.</exception>
        public PEImageAnalyzer(string path)
        {
            var exports = new List<string>();
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (reader.ReadUInt16() != 0x5A4D)
                {
                    throw new BadImageFormatException("Not a PE image.", path);
                }
                // The 32-bit value at 0x3C is the file position of the PE signature, which the
                // next line jumps to.
                reader.BaseStream.Position = 0x3C;
                reader.BaseStream.Position = reader.ReadInt32();
                if (reader.ReadUInt32() != 0x4550)
                {
                    throw new BadImageFormatException("Not a PE image.", path);
                }
                // Skips one field, reads the section count, then skips 12 bytes to reach the
                // optional header size; one more field is skipped after it.
                reader.ReadUInt16();
                int sectionCount = reader.ReadUInt16();
                reader.BaseStream.Position += 12;
                int optionalHeaderSize = reader.ReadUInt16();
                reader.ReadUInt16();
                long optionalHeader = reader.BaseStream.Position;
                // The first field of the optional header tells PE32 from PE32+, and the two
                // layouts start their data directories at different offsets.
                bool pe32Plus = reader.ReadUInt16() == 0x20B;

                // Section headers follow the optional header. Each is 40 bytes: 8 skipped, four
                // 32-bit values, and 16 skipped.
                reader.BaseStream.Position = optionalHeader + optionalHeaderSize;
                for (var i = 0; i < sectionCount; i++)
                {
                    reader.BaseStream.Position += 8;
                    uint virtualSize = reader.ReadUInt32();
                    uint virtualAddress = reader.ReadUInt32();
                    uint rawSize = reader.ReadUInt32();
                    // The larger of the virtual and raw sizes bounds the section. Example: address
                    // 0x2000 with virtual size 0x1800 and raw size 0x2000 covers 0x2000 up to
                    // 0x4000.
                    _sections.Add(Tuple.Create(virtualAddress, Math.Max(virtualSize, rawSize), reader.ReadUInt32()));
                    reader.BaseStream.Position += 16;
                }

                // The directories start 96 bytes into a PE32 header or 112 bytes into a PE32+
                // header, and their count is in the 4 bytes just before them.
                long directories = optionalHeader + (pe32Plus ? 112 : 96);
                reader.BaseStream.Position = directories - 4;
                uint directoryCount = reader.ReadUInt32();

                // A directory is read only if the count includes it; 0 means there is no CLR
                // header, so the image is unmanaged.
                uint clrHeader = directoryCount > ClrDirectory ? ReadDirectoryRva(reader, directories, ClrDirectory) : 0;
                if (clrHeader == 0)
                {
                    this.PEKinds = pe32Plus ? PortableExecutableKinds.Unmanaged32Bit | PortableExecutableKinds.PE32Plus : PortableExecutableKinds.Unmanaged32Bit;
                }
                else
                {
                    // The flags word is 16 bytes into the CLR header.
                    reader.BaseStream.Position = ToFileOffset(clrHeader) + 16;
                    uint flags = reader.ReadUInt32();
                    this.PEKinds = ((flags & ClrILOnly) != 0) ? PortableExecutableKinds.ILOnly : PortableExecutableKinds.NotAPortableExecutableImage;
                    if (pe32Plus)
                    {
                        this.PEKinds |= PortableExecutableKinds.PE32Plus;
                    }
                    if ((flags & Clr32BitRequired) != 0)
                    {
                        // Only when the 32-bit-required bit is set does the preferred bit choose
                        // between Preferred32Bit and Required32Bit.
                        this.PEKinds |= ((flags & Clr32BitPreferred) != 0) ? PortableExecutableKinds.Preferred32Bit : PortableExecutableKinds.Required32Bit;
                    }
                }

                uint exportDirectory = directoryCount > ExportDirectory ? ReadDirectoryRva(reader, directories, ExportDirectory) : 0;
                if (exportDirectory != 0)
                {
                    // At offset 24 come the name count, one skipped value, and the RVA of the
                    // array of name RVAs.
                    reader.BaseStream.Position = ToFileOffset(exportDirectory) + 24;
                    uint nameCount = reader.ReadUInt32();
                    reader.ReadUInt32();
                    long names = ToFileOffset(reader.ReadUInt32());
                    for (uint i = 0; i < nameCount; i++)
                    {
                        // Entry i is a 4-byte RVA of a zero-terminated name; for example, i = 2
                        // reads at names + 8.
                        reader.BaseStream.Position = names + (i * 4);
                        reader.BaseStream.Position = ToFileOffset(reader.ReadUInt32());
                        var name = new StringBuilder();
                        for (byte c = reader.ReadByte(); c != 0; c = reader.ReadByte())
                        {
                            // Each byte becomes one char, so names are read as single-byte text.
                            name.Append((char)c);
                        }
                        exports.Add(name.ToString());
                    }
                }
            }
            this.Exports = exports;
        }

        /// <summary>
        /// Gets the kind of code in the image, as <see cref="Module.GetPEKind"/> tells it for managed images.
        /// </summary>
        public PortableExecutableKinds PEKinds { get; }

        /// <summary>
        /// Gets the names of the functions that the image exports.
        /// </summary>
        public IEnumerable<string> Exports { get; }

        /// <summary>
        /// Each entry is 8 bytes, an RVA and a size; a size of 0 counts as absent and yields 0.
        /// Example: index 14 reads at directories + 112.
        /// </summary>
        private static uint ReadDirectoryRva(BinaryReader reader, long directories, int index)
        {
            reader.BaseStream.Position = directories + (index * 8);
            uint rva = reader.ReadUInt32();
            return reader.ReadUInt32() != 0 ? rva : 0;
        }

        private long ToFileOffset(uint rva)
        {
            foreach (var section in _sections)
            {
                // Example: in a section at 0x1000 of size 0x200 with file offset 0x400, RVA 0x1050
                // maps to 0x450.
                if (rva >= section.Item1 && rva < section.Item1 + section.Item2)
                {
                    return rva - section.Item1 + section.Item3;
                }
            }
            // Reached when no section contains the address, which includes an image with no
            // sections.
            throw new BadImageFormatException("Invalid relative virtual address.");
        }
    }
}
