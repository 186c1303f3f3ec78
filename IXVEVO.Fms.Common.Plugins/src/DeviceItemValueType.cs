namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// Enumerated values that identify value type coming in from plugin service
    /// </summary>
    public enum DeviceItemValueType
    {
        /// <summary>
        /// This indicates that the value is a Boolean
        /// </summary>
        Bool = 0,

        /// <summary>
        /// This indicates that the value is a Integer
        /// </summary>
        Int = 1,

        /// <summary>
        /// This indicates that the value is a String
        /// </summary>
        String = 2 
    }
}
