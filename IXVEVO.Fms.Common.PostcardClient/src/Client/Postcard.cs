/*
 * Builds and reads JSON postcards, which carry a list of messages that are compressed, encrypted
 * and signed under a key shared between two sides. To send a postcard, the code makes a random
 * salt and gets keys and signatures from the key negotiator. It hashes the salt into a shared
 * secret and derives a key from that secret and a random postcard id. It fills in the signed info,
 * encrypts each message, signs, and stores the entity. To read one, it deserializes the JSON, gets
 * the stored secret, derives the same key from the postcard id, checks integrity and the sequence
 * number, then decrypts. The repository holds the per-entity secret and both sequence counters
 * across these calls.
 */
using System;
using System.Linq;
using System.Net;
using System.Globalization;

using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Common.PostcardClient.Entities;
using IXVEVO.Fms.Common.PostcardClient.Exceptions;
using IXVEVO.Fms.Common.PostcardClient.Schema;
using IXVEVO.Fms.Common.PostcardClient.Utils;
using IXVEVO.Fms.Common.PostcardClient.Utils.Helpers;
using Newtonsoft.Json;

namespace IXVEVO.Fms.Common.PostcardClient.Client
{
    /// <summary>
    /// Every step is delegated to the six collaborators passed to the constructor, so behaviour
    /// depends on the implementations injected there.
    /// </summary>
    public class Postcard : IPostcard
    {
        /// <summary>
        /// One static tracer is shared by all instances; it is used only for debug and error
        /// logging.
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(Postcard));

        /// <summary>
        /// Generates a secret. Validates CertRegistryEntity and a generates shared secret.
        /// </summary>
        readonly ISecretGenerator secretGenerator;

        /// <summary>
        /// Checks for the presence of negotiation keys in the supplied signed info and performs the appropriate key negotiation operations.
        /// </summary>
        readonly IKeyNegotiator keyNegotiator;

        /// <summary>
        /// Generates the derived key for encrypting the Postcard.
        /// </summary>
        readonly IDKGenerator derivedKeyGenerator;

        /// <summary>
        /// Performs CRUD operations with the entities in the FMS Postcard database.
        /// </summary>
        readonly IPostcardEntityRepository postcardRepo;

        /// <summary>
        /// Performs cipher algorithms on the content of the postcard.
        /// </summary>
        readonly IPostcardCipher postcardCipher;

        /// <summary>
        /// Performs keyed-hash and signature algorithms to validate the contents of the Postcard.
        /// </summary>
        readonly IIntegrityValidator integrityValidator;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="secretGenerator"></param>
        /// <param name="keyNegotiator"></param>
        /// <param name="derivedKeyGenerator"></param>
        /// <param name="postcardRepo"></param>
        /// <param name="postcardCipher"></param>
        /// <param name="integrityValidator"></param>
        public Postcard(
            ISecretGenerator secretGenerator,
            IKeyNegotiator keyNegotiator,
            IDKGenerator derivedKeyGenerator,
            IPostcardEntityRepository postcardRepo,
            IPostcardCipher postcardCipher,
            IIntegrityValidator integrityValidator)
        {
            this.secretGenerator = secretGenerator;
            this.keyNegotiator = keyNegotiator;
            this.derivedKeyGenerator = derivedKeyGenerator;
            this.postcardRepo = postcardRepo;
            this.postcardCipher = postcardCipher;
            this.integrityValidator = integrityValidator;
        }

        /// <summary>
        /// Encrypts the data and returns Postcard. Signs SignedInfo and PostCardData for data integrity check at DC
        /// </summary>
        /// <param name="postcardData">object of PostcardData</param>
        /// <returns>JSON string of Postcard</returns>
        public string EncryptPostcard(PostcardData postcardData)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Generates a Postcard for a registration request. Generates random Salt. Generates Key and Signatures
        /// </summary>
        /// <param name="postcardData"></param>
        /// <returns></returns>
        public string GeneratePostcardForKeyNegotiation(PostcardData postcardData)
        {
            // A null argument is rejected before any salt, secret or repository work is done.
            Guard.ArgumentNotNull(postcardData, "postcardData");

            Tracer.DebugMsg("Generating postcard for key negotiaton started, for entityId: " + postcardData.EntityId);

            // The finally block writes the completion message whether generation succeeds or
            // throws.
            try
            {
                //1 Generate Random Salt
                var salt = PostcardHelper.GenerateRandomBytesWithoutLeadingZero(PostcardConstants.PostcardSaltSize);
                // The salt feeds both the key negotiator and the shared secret, so one random
                // value ties the negotiated keys to the derived key.
                Tracer.DebugMsg("Salt generated of size: {0} bytes", null, salt.Length);

                //2 Generate Key and Signatures and build PostcardContent with PostcardSignedInfo values
                var postcardContent = keyNegotiator.GenerateKeysAndSignatures(salt);

                //3 create postcard entity to be stored in database and populate the secret, key ids
                var postcardEntity = new PostcardEntity
                {
                    EntityId = postcardData.EntityId,
                    KeyId = postcardContent.PostcardSignedInfoValue.KeyId
                };

                //4 Hash(salt) is the shared secret
                byte[] secret = GenerateSha256Hash(salt, PostcardConstants.PostcardSecretKeySize);
                // The secret is the SHA-256 hash of the salt, cut to PostcardSecretKeySize bytes
                // when that size is positive.
                Tracer.DebugMsg("Shared Secret generated of size: " + secret.Length + " bytes");
                // The entity keeps the secret so a later ValidateAndDecryptPostcard can rebuild
                // the same derived key from it.
                postcardEntity.SetSecret(secret);

                //5 Generate PostcardId : this is a UNIQUE number.
                var postcardIdByteArray = PostcardHelper.GenerateRandomBytesWithoutLeadingZero(PostcardConstants.PostcardIdLength);
                // The postcard id is the salt for key derivation, and it travels in the signed
                // info (see the Base64 write below), so the receiver can derive the same key from
                // its stored secret.
                Tracer.DebugMsg("PostcardId generated: " + BitConverter.ToString(postcardIdByteArray) + " of size: " + postcardIdByteArray.Length + " bytes");

                //6 Generate Key : PBKDF2 of the shared secret is used as the permanent key between two sides for the device.
                var derivedKey = derivedKeyGenerator.GenerateDK(postcardEntity.GetSecret(), postcardIdByteArray);

                //7 populate the postcard entity with updated postcard content values
                PostcardEntity postcardFromRepository = postcardRepo.GetPostcard(postcardData.EntityId);

                // PopulatePostcard must run first, because it replaces header fields; SeqNum,
                // PostcardId and the messages are set on the same signed info object afterwards.
                PopulatePostcard(postcardData, postcardEntity, postcardContent);
                // A first postcard for an entity starts at sequence 1. Otherwise it reuses the
                // stored EntitySequenceNumber, which HandleError raises by one after a failed
                // request.
                postcardContent.PostcardSignedInfoValue.SeqNum = postcardFromRepository == null ? 1 : postcardFromRepository.EntitySequenceNumber;
                // The postcard id is sent as Base64 and decoded again by
                // ValidateAndDecryptPostcard to derive the key.
                postcardContent.PostcardSignedInfoValue.PostcardId = Convert.ToBase64String(postcardIdByteArray);

                //8 encrypt message array
                foreach (PostcardMessage message in postcardData.Messages)
                {
                    // Each message gets its own random IV, which is stored with the message, while
                    // all messages share one derived key.
                    postcardContent.PostcardSignedInfoValue.Messages.Add(EncryptAndCompressMessageWithKey(message, derivedKey));
                }

                //9 Integrity Check
                IntegrityFieldsGeneration(postcardContent, derivedKey);

                //10 store the postcard entity
                if (postcardFromRepository != null)
                {
                    // The entity is written only after signing succeeds, so an exception in any
                    // earlier step leaves the repository unchanged.
                    postcardRepo.UpdatePostcard(postcardEntity);
                }
                else
                {
                    postcardRepo.CreatePostcard(postcardEntity);
                }

                //11 serialize the postcard content
                return SerializePostcardContent(postcardContent);
            }
            finally
            {
                Tracer.DebugMsg("Encryption of postcard key negotiation complete.");
            }
        }

        /// <summary>
        /// Validates for the postcard and decrypts it to retrieve application data for handlers
        /// </summary>
        /// <param name="postcard">JSON string of Postcard</param>
        /// <returns>object of PostcardData(Decrypted Data)</returns>
        public PostcardData ValidateAndDecryptPostcard(string postcard)
        {
            // The raw payload is logged before it is parsed.
            Tracer.DebugMsg("Postcard validation and decryption started with payload: " + postcard);

            Tracer.DebugMsg("Validating the postcard payload.");
            // Only a JsonSerializationException is turned into InvalidPostcardException; other
            // Json.NET errors, such as a JsonReaderException from malformed text, pass through
            // unchanged.
            PostcardContent postcardContent = DeserializePostcardContent(postcard);

            Tracer.DebugMsg("Retrieving the shared secret.");
            // The secret generator finds the stored entity and secret that match this postcard's
            // content; its checks are made there.
            PostcardEntity postcardEntity = secretGenerator.RetrieveSecret(postcardContent);

            Tracer.DebugMsg("Generating the derived key.");
            // This must decode to the same bytes used as the PBKDF2 salt when the postcard was
            // generated, or the derived key and every later check will differ.
            byte[] postcardId = Convert.FromBase64String(postcardContent.PostcardSignedInfoValue.PostcardId);
            var derivedKey = derivedKeyGenerator.GenerateDK(postcardEntity.GetSecret(), postcardId);

            //Integrity Check
            IntegrityCheck(postcardContent, derivedKey);

            // The sequence check runs after the integrity check, so a postcard that fails its
            // signature throws before the stored sequence number can move forward.
            this.CheckPostcardSequenceNumber(postcardContent, postcardEntity);

            //Decrypt
            return DecryptAndGetMessageContents(postcardContent, derivedKey);
        }

        /// <summary>
        /// Accepts a postcard when no service sequence number has been seen yet (0) or when the
        /// incoming number is strictly greater, and then stores the new value. For example, with a
        /// stored 5, SeqNum 6 is accepted and 6 is saved, but a repeat of 5 or an older 4 throws
        /// PostcardException.
        /// </summary>
        private void CheckPostcardSequenceNumber(PostcardContent postcardContent, PostcardEntity postcardEntity)
        {
            if (postcardEntity.ServiceSequenceNumber == 0 || postcardEntity.ServiceSequenceNumber < postcardContent.PostcardSignedInfoValue.SeqNum)
            {
                postcardEntity.ServiceSequenceNumber = postcardContent.PostcardSignedInfoValue.SeqNum;
                this.postcardRepo.UpdatePostcard(postcardEntity);
                return;
            }
            throw new PostcardException("Sequence number was not incremented for Postcard given by server");
        }

        /// <summary>
        /// Generates EntityKey based on cloudId, EntityId and ApplicationId
        /// </summary>
        /// <param name="cloudId"></param>
        /// <param name="entityId"></param>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public string GenerateEntityKey(string cloudId, string entityId, string applicationId)
        {
            // Pure pass-through to the secret generator; no state in this class is read or
            // changed.
            return secretGenerator.GenerateEntityKey(cloudId, entityId, applicationId);
        }

        /// <summary>
        /// Handle the error and update the sequence number in postcardRepo
        /// </summary>
        /// <param name="status"></param>
        /// <param name="postcardEntityId"></param>
        /// <returns></returns>
        public bool HandleError(HttpStatusCode status, string postcardEntityId)
        {
            // A null id throws PostcardException at once instead of returning false. On the other
            // path the method returns true, so it never returns false.
            if (postcardEntityId != null)
            {
                try
                {
                    PostcardEntity postcardEntity = postcardRepo.GetPostcard(postcardEntityId);
                    // Raising EntitySequenceNumber makes the next
                    // GeneratePostcardForKeyNegotiation call for this entity send SeqNum one
                    // higher; for example, 3 becomes 4.
                    postcardEntity.EntitySequenceNumber = postcardEntity.EntitySequenceNumber + 1;
                    postcardRepo.UpdatePostcard(postcardEntity);
                    return true;
                }
                catch (Exception ex)
                {
                    Tracer.ErrorMsg("An error occurred in HandleError.", ex);

                    // Any repository failure, including a failed lookup, is logged and rethrown
                    // wrapped in PostcardException with the original as inner exception.
                    throw new PostcardException("An error occurred in Handle Error.", ex);
                }
            }
            else
            {
                Tracer.ErrorMsg("Postcard Data was null.");

                throw new PostcardException("Postcard Data was null.");
            }
        }

        /// <summary>
        /// Reverses EncryptAndCompressMessageWithKey for each message: it decrypts first and then
        /// decompresses, the opposite of the sending order. The returned messages keep the original
        /// compression and encryption labels but carry plain content.
        /// </summary>
        private PostcardData DecryptAndGetMessageContents(PostcardContent postcardContent, byte[] derivedKey)
        {
            // An ApplicationId that does not parse as an integer makes GetApplicationType throw
            // before any message is decrypted.
            var pd = new PostcardData
                     {
                         ApplicationType = GetApplicationType(postcardContent.PostcardSignedInfoValue.ApplicationId),
                         EntityId = postcardContent.PostcardSignedInfoValue.EntityId
                     };


            foreach (var item in postcardContent.PostcardSignedInfoValue.Messages)
            {
                var iv = Convert.FromBase64String(item.IV);
                // An empty IV only skips the log line; the empty array is still passed to the
                // cipher if the message says it is encrypted.
                if (iv.Any())
                {
                    Tracer.DebugMsg("IV received in postcard: " + BitConverter.ToString(iv) + " of size: "
                                    + iv.Count() + " bytes");
                }
                var contentType = item.ContentType;
                var compressionType = item.Compression;
                var encType = item.Encryption;

                //Note: Spec states that not compressing is allowable. Empty compressionType or encType would mean NO compression or NO encryption

                var postcardContentByteArray = Convert.FromBase64String(item.Content);

                Tracer.DebugMsg("Decrypting the message content with encryption/decryption algo: " + encType);

                // Decryption happens only when the encryption label equals the AES-128 value
                // exactly; any other label, including empty, leaves the bytes as they are.
                var decompressedContent = encType == PostcardEncryption.Aes128.Value
                                              ? this.postcardCipher.Decrypt(postcardContentByteArray, GetMek(derivedKey),
                                                                            iv)
                                              : postcardContentByteArray;

                Tracer.DebugMsg("Uncompressing the message content with compressionType: " + compressionType);

                byte[] uncompressedContent;
                try
                {
                    // A Gzip label means the decrypted bytes are decompressed; any other label
                    // passes them through, so unlabelled content is returned as it arrived.
                    uncompressedContent = compressionType == PostcardCompression.Gzip.Value
                                              ? PostcardCompression.Gzip.Uncompress(decompressedContent)
                                              : decompressedContent;
                }
                catch (System.IO.IOException ioEx)
                {
                    Tracer.ErrorMsg("IOException occured while uncompressing the message content.",ioEx);
                    // Both catch blocks throw a new PostcardException without the caught exception
                    // attached, so the cause appears only in the error log.
                    throw new PostcardException();
                }
                catch (Exception gzipEx)
                {
                    Tracer.ErrorMsg("Exception occured while uncompressing the message content.",gzipEx);
                    throw new PostcardException();
                }

                var message = new PostcardMessage
                              {
                                  Compression = compressionType,
                                  Content = Convert.ToBase64String(uncompressedContent),
                                  ContentType = contentType,
                                  Encryption = encType
                              };
                pd.Messages.Add(message);
            }

            Tracer.DebugMsg("Decryption and validation of postcard complete.");

            return pd;
        }

        /// <summary>
        /// Turns the JSON text into PostcardContent, mapping Json.NET serialization failures to
        /// InvalidPostcardException.
        /// </summary>
        private static PostcardContent DeserializePostcardContent(string postcard)
        {
            try
            {
                Tracer.DebugMsg("Deserializing json to postcard content.");

                return JsonConvert.DeserializeObject<PostcardContent>(postcard);
            }
            catch (JsonSerializationException ex)
            {
                Tracer.DebugMsg("Json deserialization failed. " + ex.Message);
                Tracer.ErrorMsg("The postcard is invalid.");

                throw new InvalidPostcardException();
            }
        }

        /// <summary>
        /// Compresses and then encrypts one message under the MEK half of the derived key with a
        /// fresh random IV. Missing labels default to AES-128 and Gzip, so a message with neither
        /// set is both compressed and encrypted.
        /// </summary>
        private PostcardMessage EncryptAndCompressMessageWithKey(PostcardMessage postcardMessage, byte[] derivedKey)
        {
            var iv = PostcardHelper.GenerateRandomBytesWithoutLeadingZero(PostcardConstants.IVLength);

            Tracer.DebugMsg("IV received in postcard: " + BitConverter.ToString(iv) + " bytes of size: " + iv.Count());

            var contentType = postcardMessage.ContentType;
            var encryptionType = postcardMessage.Encryption ?? PostcardEncryption.Aes128.Value;
            var compressionType = postcardMessage.Compression ?? PostcardCompression.Gzip.Value;

            // Input Content must be Base64; invalid Base64 makes Convert throw a FormatException,
            // which is not caught here.
            var uncompressedContent = Convert.FromBase64String(postcardMessage.Content);

            Tracer.DebugMsg("Compressing the message content with compressionType: " + compressionType);

            byte[] compressedContent;

            try
            {
                // Label matching is case-insensitive, and the label is copied to the output
                // exactly as supplied.
                compressedContent = compressionType.Equals(PostcardCompression.Gzip.Value, StringComparison.OrdinalIgnoreCase)
                                        ? PostcardCompression.Gzip.Compress(uncompressedContent)
                                        : uncompressedContent;
            }
            catch (System.IO.IOException ex)
            {
                Tracer.ErrorMsg("IOException occured while compressing the message content: " + ex);
                // Only an IOException is turned into PostcardException here; other compression
                // exceptions pass through.
                throw new PostcardException();
            }


            Tracer.DebugMsg("Encrypting the message content with encryption/decryption algo: " + encryptionType);

            var encryptedContent = encryptionType.Equals(PostcardEncryption.Aes128.Value, StringComparison.OrdinalIgnoreCase)
                                       ? this.postcardCipher.Encrypt(compressedContent, GetMek(derivedKey), iv)
                                       : compressedContent;

            return new PostcardMessage
                   {
                       Compression = compressionType,
                       Content = Convert.ToBase64String(encryptedContent),
                       ContentType = contentType,
                       Encryption = encryptionType,
                       IV = Convert.ToBase64String(iv)
                   };
        }

        /// <summary>
        /// Returns SHA256 generated Hash
        /// </summary>
        /// <param name="content"></param>
        /// <param name="size"></param>
        /// <returns>byte[] of SHA256 generated Hash</returns>
        private static byte[] GenerateSha256Hash(byte[] content, int size)
        {
            // Empty or null content is rejected before hashing.
            Guard.ArgumentListNotNullOrEmpty(content, "content");

            byte[] hash;

            using (System.Security.Cryptography.HashAlgorithm algorithm = new System.Security.Cryptography.SHA256CryptoServiceProvider())
            {
                hash = algorithm.ComputeHash(content);
            }

            // A positive size keeps only the first size bytes of the 32-byte SHA-256 digest; for
            // example, size 16 returns bytes 0 to 15. A size of 0 or less returns the whole
            // digest, and a size above 32 makes Array.Copy throw.
            if (size > 0)
            {
                var sizedKey = new byte[size];
                Array.Copy(hash, sizedKey, size);
                return sizedKey;
            }

            return hash;
        }


        /// <summary>
        /// Returns the application type for the application id given in the postcard content
        /// </summary>
        /// <param name="applicationIdFromPostcardContent"></param>
        /// <returns></returns>
        private static string GetApplicationType(string applicationIdFromPostcardContent)
        {
            Tracer.DebugMsg("Retrieving application type from input string: " + applicationIdFromPostcardContent);

            int applicationTypeId;
            // The text must be an integer; for example "abc" fails TryParse and the postcard is
            // rejected as invalid.
            if (int.TryParse(applicationIdFromPostcardContent, out applicationTypeId))
            {
                // The parsed number is looked up through ApplicationType, and the id from that
                // lookup is returned as text rather than the original input string.
                return ApplicationType.GetApplicationType(applicationTypeId).ApplicationId.ToString(CultureInfo.CurrentCulture);
            }

            Tracer.DebugMsg("Failed to parse an application type from input string: " + applicationIdFromPostcardContent);
            Tracer.ErrorMsg("Postcard is invalid.  Unknown AppicationType");

            throw new InvalidPostcardException();
        }

        /// <summary>
        /// Returns date for passed format
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        private static string GetDate(string format)
        {
            // Uses local time and the current culture, so the same format string can produce
            // different text on machines with other settings.
            return DateTime.Now.ToString(format, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets Message Authentication Key
        /// </summary>
        /// <param name="derivedKey"></param>
        /// <returns>Messege Authentication Key</returns>
        private static byte[] GetMak(byte[] derivedKey)
        {
            //Splice the 256 bit PBKDF2 key into two pieces:
            //1 First half is 128 bit MAK
            //2 Second half is 128 bit MEK
            var mak = new byte[PostcardConstants.MakLength];
            // The MAK is the first MakLength bytes of the derived key. With a 32-byte key and
            // 16-byte halves, that is bytes 0 to 15.
            Array.Copy(derivedKey, 0, mak, 0, PostcardConstants.MakLength);
            Tracer.DebugMsg("MAK generated of size: " + mak.Length + " bytes");
            return mak;
        }

        /// <summary>
        /// Returns Message Encryption Key
        /// </summary>
        /// <param name="derivedKey"></param>
        /// <returns> Messege Encryption Key</returns>
        private static byte[] GetMek(byte[] derivedKey)
        {
            //Splice the 256 bit PBKDF2 key into two pieces:
            //1 First half is 128 bit MAK
            //2 Second half is 128 bit MEK
            var mek = new byte[PostcardConstants.MekLength];
            // The MEK starts right after the MAK; with 16-byte halves it is bytes 16 to 31, so the
            // two keys never overlap.
            Array.Copy(derivedKey, PostcardConstants.MakLength, mek, 0, PostcardConstants.MekLength);
            Tracer.DebugMsg("MEK generated: " + mek + " of size: " + mek.Length + " bytes");
            return mek;
        }

        private void IntegrityCheck(PostcardContent postcardContent, byte[] dk)
        {
            // Signed info with no negotiation keys is verified here with the MAK. When keys are
            // present, this check is left to the negotiation step, as the else branch logs.
            if (postcardContent.PostcardSignedInfoValue.Keys.Count <= 0)
            {
                Tracer.DebugMsg("Checking postcard integrity");
                // The check re-serializes the deserialized object, so the canonized text must
                // match what IntegrityFieldsGeneration signed on the sending side.
                var signedInfo = JsonConvert.SerializeObject(postcardContent.PostcardSignedInfoValue);
                Tracer.DebugMsg("serialized signedinfo: \n\n" + signedInfo);
                var canonSignedInfo = PostcardHelper.Canonize(signedInfo);
                Tracer.DebugMsg("canonized signed info: " + canonSignedInfo);

                PostcardSignature postcardSignatureToBeValidated = null;
                // Signatures are matched to the signed KeyId without regard to case; if several
                // match, the last one is the one validated.
                foreach (var item in postcardContent.SignaturesValue.Where(signature => postcardContent.PostcardSignedInfoValue.KeyId.Equals(signature.KeyId, StringComparison.OrdinalIgnoreCase)))
                {
                    postcardSignatureToBeValidated = new PostcardSignature() { Signature = item.Signature, Hash = postcardContent.Hash };
                }

                if (postcardSignatureToBeValidated == null)
                {
                    Tracer.ErrorMsg("Mismatch of postcard signatures for keyId: " + postcardContent.PostcardSignedInfoValue.KeyId);
                    throw new InvalidSignatureException();
                }

                // The signature is checked together with the postcard-level Hash using the MAK
                // half of the derived key; what happens on a mismatch depends on the validator.
                this.integrityValidator.ValidateHashAndSignature(canonSignedInfo, GetMak(dk), postcardSignatureToBeValidated);
            }
            else
            {
                Tracer.DebugMsg("Deferring signed content integrity check. Postcard requires key negotiation.  Integrity will be checked during that process.");
            }
        }

        /// <summary>
        /// Signs the finished signed info by canonizing its JSON and asking the validator for a
        /// key-negotiation hash and signature. It records the hash on the content and adds one
        /// signature entry under the signed KeyId.
        /// </summary>
        private void IntegrityFieldsGeneration(PostcardContent postcardContent, byte[] dk)
        {
            var signedInfo = JsonConvert.SerializeObject(postcardContent.PostcardSignedInfoValue);
            Tracer.DebugMsg("serialized signedinfo: " + signedInfo);
            var canonSignedInfo = PostcardHelper.Canonize(signedInfo);
            Tracer.DebugMsg("canonized signed info: " + canonSignedInfo);

            if (dk != null)
                Tracer.DebugMsg("dk Not Null");

            // The signature is computed from the canonized signed info alone; the derived key is
            // only checked for null and logged.
            var postcardSignatures = this.integrityValidator.GenerateHashAndSignaturesForKeyNegotiation(canonSignedInfo);

            postcardContent.Hash = postcardSignatures.Hash;
            var postcardSignature = new Signatures
            {
                KeyId = postcardContent.PostcardSignedInfoValue.KeyId,
                Signature = postcardSignatures.Signature
            };
            // The signature is appended, so any signatures already on the content stay in place.
            postcardContent.SignaturesValue.Add(postcardSignature);
        }

        /// <summary>
        /// Overwrites the header fields of the existing signed info, or of a new one if it is null.
        /// Messages, SeqNum and PostcardId are left for the caller to set.
        /// </summary>
        private static void PopulatePostcard(PostcardData postcardData, PostcardEntity postcardEntity, PostcardContent postcardContent)
        {
            var info = postcardContent.PostcardSignedInfoValue ?? new PostcardSignedInfo();

            info.Version = PostcardConstants.PostcardVersion;
            info.MimeType = PostcardConstants.PostcardMimeType;

            //note: The Server Name (FMS, for exmaple) will be the creator/application type
            info.Creator = Creator.Service.ServiceName;
            // A missing application type defaults to "1".
            info.ApplicationId = postcardData.ApplicationType == null ? "1" : postcardData.ApplicationType;
            // KeyId comes from the entity, which took it from the key negotiator, so the stored
            // entity and the signed header name the same key.
            info.KeyId = postcardEntity.KeyId;
            info.Timestamp = GetDate(PostcardConstants.PostcardDateFormat);
            info.EntityId = postcardData.EntityId;

            postcardContent.PostcardSignedInfoValue = info;

        }

        /// <summary>
        /// Mirrors DeserializePostcardContent: a serialization failure becomes
        /// InvalidPostcardException, and the error's message is only logged.
        /// </summary>
        private static string SerializePostcardContent(PostcardContent content)
        {
            try
            {
                Tracer.DebugMsg("Serializing postcard content to JSON.");

                return JsonConvert.SerializeObject(content);
            }
            catch (JsonSerializationException ex)
            {
                Tracer.DebugMsg("Json serialization failed. " + ex.Message);
                Tracer.ErrorMsg("The postcard content is invalid.");

                throw new InvalidPostcardException();
            }
        }
    }
}
