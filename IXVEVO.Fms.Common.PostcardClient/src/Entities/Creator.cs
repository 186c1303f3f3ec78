/*
 * Holds a single creator instance, Service, whose ServiceName is "entity"; the private constructor
 * means no other Creator can be made.
 */
namespace IXVEVO.Fms.Common.PostcardClient.Entities
{
    public sealed class Creator
    {
        #region Constructors

        public static readonly Creator Service = new Creator("entity");
        private Creator(string value)
        {
            ServiceName = value;
        }

        #endregion Constructors

        #region Properties

        public string ServiceName
        {
            get;
            private set;
        }

        #endregion Properties
    }
}
