// Part of the printer stand-in: a reboot. A set of prtGeneralReset (1.3.6.1.2.1.43.5.1.1.3.1) to
// powerCycleReset(4) makes the device answer nothing for a while (10 s, or --reboot-seconds <n>), then
// answer again with prtGeneralReset back at notResetting(3).
using System;
using NetToolWorks.Snmp;

namespace Printer
{
    public static class Reboot
    {
        public const string GeneralResetOid = "1.3.6.1.2.1.43.5.1.1.3.1";
        private const int PowerCycleReset = 4;
        private const int NotResetting = 3;
        private static DateTime downUntil = DateTime.MinValue;

        public static TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(10);

        public static bool IsDown => DateTime.UtcNow < downUntil;

        /// <summary>After a set: starts the reboot when the set asked for a power cycle.</summary>
        public static void AfterSet(MibData data)
        {
            if (data.Get(GeneralResetOid) is SnmpIntegerVariable reset && reset.Value == PowerCycleReset)
            {
                data.Set(new SnmpIntegerVariable(GeneralResetOid, NotResetting));
                downUntil = DateTime.UtcNow + Duration;
                Console.WriteLine("rebooting for " + Duration.TotalSeconds + " s");
            }
        }
    }
}
