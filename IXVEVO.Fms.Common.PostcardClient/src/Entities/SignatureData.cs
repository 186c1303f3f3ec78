/*
 * Holds the data, key and signature bytes for one verification in three mutable slots. The setters
 * store the caller's array itself and the getters return it, so later changes to either array are
 * visible on both sides, unlike PostcardEntity, which clones its secret.
 */
namespace IXVEVO.Fms.Common.PostcardClient.Entities
{
    public class SignatureData
    {
        private byte[] Data;
        private byte[] Key;
        private byte[] SignatureTobeVerified;

        public byte[] GetData()
        {
            return Data;
        }
        public void SetData(byte[] newData)
        {
            this.Data = newData;
        }

        public byte[] GetKey()
        {
            return Key;
        }
        public void SetKey(byte[] newKey)
        {
            this.Key = newKey;
        }

        public byte[] GetSignatureToBeVerified()
        {
            return this.SignatureTobeVerified;
        }

        public void SetSignatureToBeVerified(byte[] signatureToBeVerified)
        {
            this.SignatureTobeVerified = signatureToBeVerified;
        }
    }
}
