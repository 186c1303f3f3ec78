/*
 * Authentication algorithms; Sha1 and Md5 share values with SHA and MD5.
 */
namespace IXVEVO.Fms.CommunicationLibrary {
    public enum SnmpV3AuthenticationAlgorithm { SHA, MD5, Sha1 = SHA, Md5 = MD5 }
}
