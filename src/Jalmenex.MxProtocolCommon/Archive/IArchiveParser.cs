using System.IO;

namespace Jalmenex.MxProtocolCommon.Archive
{
    /// <summary>
    /// Reads archive records from the concatenated archive files; supplied by the library's caller.
    /// </summary>
    public interface IArchiveParser
    {
        bool IsEndOfData(Stream stream);

        /// <summary>
        /// One record: timestamp (DateTime), status (hex text), value (hex text), event code.
        /// </summary>
        object[] ReadFields(Stream stream);
    }
}
