namespace IXVEVO.Fms.Common.PostcardClient.Entities
{
    /// <summary>
    /// Per-entity key state: id, both sequence numbers, key id and the shared secret.
    /// </summary>
    public class PostcardEntity
    {
        /// <summary>
        /// Held as a private copy. GetSecret and SetSecret both clone, so callers cannot change the
        /// stored secret through an array they hold.
        /// </summary>
        private byte[] secretBytes;

        /// <summary>
        /// Persists the id of the entity
        /// </summary>
        public string EntityId { get; set; }

        public long EntitySequenceNumber { get; set; }

        public long ServiceSequenceNumber { get; set; }

        public string KeyId { get; set; }

        /// <summary>
        /// Returns the secret as a byte array.
        /// </summary>
        public byte[] GetSecret()
        {
            if (this.secretBytes == null)
            {
                return null;
            }
            return (byte[])this.secretBytes.Clone();
        }

        /// <summary>
        /// Sets the secret from a byte array.
        /// </summary>
        /// <param name="secret">Secret is expected to be a byte array.</param>
        public void SetSecret(byte[] secret)
        {
            if (secret == null)
            {
                this.secretBytes = null;
                return;
            }
            this.secretBytes = (byte[])secret.Clone();
        }
    }
}
