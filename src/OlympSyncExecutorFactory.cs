using System;
using SyncLibrary;
using SyncLibrary.Framework;

namespace DeviceSync
{
    /// <summary>
    /// Media data gets a MediaSyncExecutor, PIM data a PimSyncExecutor; every other type is created
    /// by the base factory.
    /// </summary>
    public class OlympSyncExecutorFactory : SyncExecutorFactory
    {
        #region method

        public override SyncExecutor CreateInstance(SyncEngineData engineData)
        {
            if (engineData == null)
            {
                // Thrown before reading the data type, which would otherwise fail on a null
                // reference.
                throw new ArgumentNullException("engineData");
            }

            SyncDataType dataType = engineData.SyncDataType;
            switch (dataType)
            {
                case SyncDataType.Media:
                    return new MediaSyncExecutor(engineData);
                case SyncDataType.Pim:
                    return new PimSyncExecutor(engineData);
                default:
                    return base.CreateInstance(engineData);
            }
        }

        #endregion method
    }
}
