using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Reflection;

namespace IXVEVO.NordaVo.ManagementConsole.Security
{
    /// <summary>
    /// Derives the AES key for Common from property values compiled into this assembly.
    /// </summary>
    class KeyGen
    {
        KeyGen() { }

        private static object syncRootForDownloaderInstance = new object();
        private static volatile KeyGen instance = null;

        public static KeyGen KeyGenInstance
        {
            get
            {
                // Double-checked locking. Because instance is volatile, other threads see the
                // fully constructed object.
                if (instance == null)
                {
                    lock (syncRootForDownloaderInstance)
                    {
                        if (instance == null)
                            instance = new KeyGen();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Gets a dynamically generated key
        /// </summary>
        /// <returns>Generated Key</returns>
        public byte[] GetKey()
        {
            try
            {
                string text = GetProperties("Key");

                // When no matching property is found the string stays empty and null is returned,
                // which leaves Common without a key.
                if (text != String.Empty)
                {
                    // The SHA-256 of the concatenated string gives 32 bytes, which are used as the
                    // AES-256 key.
                    return GetHash(text);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return null;
        }

        /// <summary>
        ///  returns SHA256 Byte[] hash
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private byte[] GetHash(String text)
        {
            try
            {
                SHA256 shaM = SHA256.Create();
                Byte[] hash = shaM.ComputeHash(Encoding.UTF8.GetBytes(text));
                return hash;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Gets a concatenated string of all classes within the assembly that are within a give namespace
        /// and have the matching property name
        /// This is is used to generate the key for encryption/decryption purposes
        /// </summary>
        /// <param name="nameSpace">Namespace to search, this is assumed to have key value pair properties that contain "Key" as the property name</param>
        /// <returns>Concatenated string</returns>
        private String GetProperties(String nameSpace)
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                String returnString = String.Empty;

                foreach (var type in assembly.GetTypes())
                {
                    if (type != null)
                    {
                        // Ordinal, case-sensitive substring match. Any namespace containing "Key"
                        // contributes, for example the Key1 and Key2 namespaces.
                        if (type.Namespace != null && type.Namespace.Contains(nameSpace))
                        {
                            // Each matching type needs a public parameterless constructor.
                            // Otherwise this call throws and no key is produced.
                            Object instance = Activator.CreateInstance(type);

                            if (instance != null)
                            {
                                //GetType properties on type  
                                PropertyInfo[] piInstance = type.GetProperties();

                                //find matching property method
                                foreach (PropertyInfo pi in piInstance)
                                {
                                    if (pi != null)
                                    {
                                        if (pi.Name == "Key")
                                        {
                                            // Each property named Key adds its value followed by
                                            // its namespace, in the order GetTypes returns the
                                            // types. Changing any value, any namespace or the set
                                            // of types changes the key, and data encrypted earlier
                                            // no longer decrypts.
                                            returnString += pi.GetValue(instance, null);
                                            returnString += type.Namespace;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return returnString;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
