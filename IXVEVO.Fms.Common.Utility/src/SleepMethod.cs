/*
 * Delegate type for a sleep routine given a total duration and returning a Boolean.
 */
using System;

namespace IXVEVO.Fms.Common.Utility
{
    public delegate Boolean SleepMethod(TimeSpan totalSleepTime);
}
