// Stand-in for the desktop program's COM data-service library (not in this repo): the progress callback of a copy
// and the basic information of a file entry. The copy itself is done by Olymp.DeviceOperations.DeviceOperationHelper.
namespace NMDataServicesLib
{
    /// <summary>
    /// Receives the progress of a copy. The last call of a copy has lDone equal to lTotal.
    /// </summary>
    public interface INMDSProgressCallback
    {
        /// <summary>
        /// Reports how much of the copy is done.
        /// </summary>
        /// <param name="lDone">The units copied so far.</param>
        /// <param name="lTotal">The units to copy in all.</param>
        /// <param name="bstrCurrentUri">The Uri being written.</param>
        /// <param name="hrCallbackReason">The reason of the call (0: progress).</param>
        void Progress(int lDone, int lTotal, string bstrCurrentUri, int hrCallbackReason);
    }

    /// <summary>
    /// Basic information of a file entry opened through UriAccessFactory.
    /// </summary>
    public interface INMDSDirEntryBasicInfo
    {
        /// <summary>
        /// Gets the size of the file.
        /// </summary>
        /// <returns>The size, split in a high and a low 32-bit part.</returns>
        NMDS_LARGE_INTEGER GetFileSize();
    }

    /// <summary>
    /// A 64-bit number split in two 32-bit parts.
    /// </summary>
    public struct NMDS_LARGE_INTEGER
    {
        /// <summary>
        /// The low 32 bits.
        /// </summary>
        public int lLow;

        /// <summary>
        /// The high 32 bits.
        /// </summary>
        public int lHigh;
    }
}
