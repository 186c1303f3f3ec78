/*
 * Privacy ciphers; Des, Aes and Aes128 share values with DES, AES, AES128.
 */
namespace IXVEVO.Fms.CommunicationLibrary {
    public enum SnmpV3PrivacyAlgorithm {DES, TripleDES, AES, AES128, AES192, AES256, Des = DES, Aes = AES, Aes128 = AES128}
}
