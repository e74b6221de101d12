namespace DeviceSync
{
    /// <summary>
    /// This class will be binded to the RestoreHandlerControl item. It has one propery HandlerName 
    /// which displays on source table.
    /// </summary>
    public class RestoreHandlerInfo
    {
        public RestoreHandlerInfo(string handlerName)
        {
            // New handlers start checked, so they are included unless the user clears them.
            HandlerName = handlerName;
            IsChecked = true;
        }

        /// <summary>
        /// Gets Handler Name, which is displayed on the Restore folder item.
        /// </summary>
        public string HandlerName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is checked.
        /// </summary>
        public bool IsChecked { get; set; }
    }
}
