namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// What the cloud knows of a device's supplies: a cloned, swapped or copied state restricts
    /// the totals reported for it.
    /// </summary>
    public enum OcvStatus
    {
        Unknown,
        NoChange,
        Success,
        Full_Clone,
        Swap_Check,
        Copy_Detected,
        Additional_Devices
    }
}
