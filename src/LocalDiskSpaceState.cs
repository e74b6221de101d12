namespace DeviceSync
{
    /// <summary>
    /// The Local Disk Space State
    /// </summary>
    public enum LocalDiskSpaceState
    {
        /// <summary>
        /// The Disk space is enough
        /// </summary>
        DiskSpaceEnough,

        /// <summary>
        /// The free space of system partition is not enough
        /// </summary>
        SystemPartitionNotEnough,

        /// <summary>
        /// The free space of other partition which is the dir of MediaHub backup saving path is not enough
        /// </summary>
        NormalPartitionNotEnough
    };
}
