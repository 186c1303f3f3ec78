/*
 * Its Key value is read by reflection and hashed into Common's AES key.
 */
namespace IXVEVO.NordaVo.ManagementConsole.Security.Key2
{
    using System;

    class Key2
    {
        public String Key
        {
            get
            {
                return "KEY2_PLACEHOLDER";
            }
        }
    }
}
