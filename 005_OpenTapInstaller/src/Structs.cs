/*
 * Plain data: an address-and-size pair and a file format kind.
 */
namespace OpenTap.Installer
{
    public struct DataDirectory
    {
        public int VirtualAddress;
        public int Size;
    }

    public enum Format
    {
        Generic,
        PE32,
        PE32Plus,
    }
}
