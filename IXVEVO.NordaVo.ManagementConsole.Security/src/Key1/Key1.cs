/*
 * Its Key value is read by reflection and hashed into Common's AES key.
 */
namespace IXVEVO.NordaVo.ManagementConsole.Security.Key1
{
    using System;

    class Key1
    {
        public String Key
        {
            get
            {
                return "KEY1_PLACEHOLDER";
            }
        }
    }
}
