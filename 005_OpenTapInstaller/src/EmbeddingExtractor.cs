using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace OpenTap.Installer
{
    /// <summary>
    /// Reads the named texts embedded in the installer file. They sit in one block at the end of
    /// the file, or, in a PE file that has a certificate table, at the end of that table, so a
    /// signed installer keeps them. The block is its entries (name and text, each written as
    /// BinaryWriter.Write(string) writes it), then their length in bytes as an Int32, then Marker.
    /// </summary>
    public static class EmbeddingExtractor
    {
        public static readonly byte[] Marker = Encoding.ASCII.GetBytes("TAPEMBED");

        /// <summary>
        /// Returns an empty dictionary when the file has no block.
        /// </summary>
        public static Dictionary<string, string> GetEmbeddedData(string path)
        {
            var data = new Dictionary<string, string>();
            using (var reader = new BinaryReader(File.OpenRead(path), Encoding.UTF8))
            {
                long end = reader.BaseStream.Length;
                var certificates = GetCertificateTable(reader);
                if (certificates.Size > 0)
                    end = (long)certificates.VirtualAddress + certificates.Size;

                long entriesEnd = end - Marker.Length - 4;
                if (entriesEnd < 0 || end > reader.BaseStream.Length)
                    return data;
                reader.BaseStream.Position = entriesEnd;
                int length = reader.ReadInt32();
                if (!reader.ReadBytes(Marker.Length).SequenceEqual(Marker) || length < 0 || length > entriesEnd)
                    return data;

                reader.BaseStream.Position = entriesEnd - length;
                while (reader.BaseStream.Position < entriesEnd)
                    data[reader.ReadString()] = reader.ReadString();
            }
            return data;
        }

        static Format GetFormat(BinaryReader reader, out long optionalHeader)
        {
            optionalHeader = 0;
            var stream = reader.BaseStream;
            // "MZ", and at 0x3C the offset of "PE\0\0"; the optional header follows the 20-byte
            // file header and starts with its magic number.
            if (stream.Length < 0x40 || reader.ReadUInt16() != 0x5A4D)
                return Format.Generic;
            stream.Position = 0x3C;
            long pe = reader.ReadInt32();
            if (pe < 0 || pe + 26 > stream.Length)
                return Format.Generic;
            stream.Position = pe;
            if (reader.ReadUInt32() != 0x4550)
                return Format.Generic;
            optionalHeader = pe + 24;
            stream.Position = optionalHeader;
            switch (reader.ReadUInt16())
            {
                case 0x10B:
                    return Format.PE32;
                case 0x20B:
                    return Format.PE32Plus;
                default:
                    return Format.Generic;
            }
        }

        /// <summary>
        /// The certificate table is the fifth data directory, which start 96 (PE32) or 112 (PE32+)
        /// bytes into the optional header; its VirtualAddress is a file offset.
        /// </summary>
        static DataDirectory GetCertificateTable(BinaryReader reader)
        {
            var format = GetFormat(reader, out var optionalHeader);
            if (format == Format.Generic)
                return new DataDirectory();
            long position = optionalHeader + (format == Format.PE32 ? 96 : 112) + 4 * 8;
            if (position + 8 > reader.BaseStream.Length)
                return new DataDirectory();
            reader.BaseStream.Position = position;
            return new DataDirectory { VirtualAddress = reader.ReadInt32(), Size = reader.ReadInt32() };
        }
    }
}
