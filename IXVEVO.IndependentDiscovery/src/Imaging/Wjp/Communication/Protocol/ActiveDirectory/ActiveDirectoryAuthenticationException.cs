namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    using System;
    using System.Collections.Specialized;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

    /// <summary>
    /// Represents an error during active directory logon.
    /// </summary>
    [Serializable]
    public class ActiveDirectoryAuthenticationException : WjpException
    {
        /// <summary>
        /// Fixed key for the domain list in Data; changing it stops DomainCollection from finding
        /// lists stored by instances serialized with the old key.
        /// </summary>
        private const string domainCollectionKey = "98A6C024-A41A-40d1-8483-DC1A738DF319";

        /// <summary>
        /// Initializes a new instance of the ActiveDirectoryAuthenticationException
        /// class with a specified message that describes the error, the domain
        /// collection used to authenticate the user.
        /// </summary>
        /// <param name="domainCollection">
        /// The <see cref="StringCollection"/> of domains used to authenticate to.
        /// </param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ActiveDirectoryAuthenticationException(StringCollection domainCollection) : base("Logon failure: unknown user name or bad password.")
        {
            // Kept in Data rather than a field so it travels with the base exception's
            // serialization; the serialization constructor restores nothing itself. Data is
            // overridable, so a subclass override runs here before its own constructor body.
            this.Data.Add(domainCollectionKey, domainCollection);
        }

        /// <summary>
        /// Initializes a new instance of the ActiveDirectoryAuthenticationException
        /// class with a specified error message and the domain collection being used
        /// to authenticate against.
        /// </summary>
        /// <param name="message">A <see cref="String"/> object containing the message.</param>
        /// <param name="domainCollection">The <see cref="StringCollection"/> of
        /// domains used to authenticate to.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ActiveDirectoryAuthenticationException(StringCollection domainCollection, string message) : base(message)
        {
            // A null collection is stored as null, and DomainCollection then returns null, not an
            // empty list.
            this.Data.Add(domainCollectionKey, domainCollection);
        }

        /// <summary>
        /// Initializes a new instance of the ActiveDirectoryAuthenticationException
        /// class with a specified error message and a reference to the inner exception
        /// that is the cause of this exception.
        /// </summary>
        /// <param name="message">A <see cref="String"/> object containing the message.</param>
        /// <param name="e">The inner exception.</param>
        /// <param name="domainCollection">The <see cref="StringCollection"/> of
        /// domains used to authenticate to.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ActiveDirectoryAuthenticationException(StringCollection domainCollection, string message, Exception e) : base(message, e)
        {
            // Same storage rule as the other constructors; the inner exception does not replace
            // the domain list.
            this.Data.Add(domainCollectionKey, domainCollection);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveDirectoryAuthenticationException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected ActiveDirectoryAuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Gets the <see cref="StringCollection"/> containing the domains
        /// attempted to authenticate against.
        /// </summary>
        /// <remarks>If the exception holds no domain collection
        /// then an empty <see cref="StringCollection"/> is returned.
        /// </remarks>
        public StringCollection DomainCollection
        {
            get
            {
                if (this.Data.Contains(domainCollectionKey))
                {
                    // Throws InvalidCastException if other code has put a non-StringCollection
                    // value under this key.
                    return (StringCollection)this.Data[domainCollectionKey];
                }
                // A new empty collection on each call; adding to it does not change the exception.
                return new StringCollection();
            }
        }
    }
}
