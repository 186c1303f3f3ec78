/*
 * Actions a resource can request. None is the default value.
 */
using System;

namespace IXVEVO.Fms.Common.MefContract
{
    [Serializable]
    public enum Method
    {
        None,
        Run,
        RunWait,
        Cancel
    }
}
