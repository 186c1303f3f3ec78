namespace IXVEVO.Fms.Common.Utility
{
    /// <summary>
    /// Guard's checks in extension form: <c>value.ArgumentNotNull("name")</c>.
    /// </summary>
    public static class GuardExtensions
    {
        /// <summary>
        /// Also works on a null receiver, because an extension method is a static call; that null
        /// is still reported as ArgumentNullException.
        /// </summary>
        public static void ArgumentNotNull(this object argumentValue, string argumentName)
        {
            Guard.ArgumentNotNull(argumentValue, argumentName);
        }

        public static void ArgumentNotNullOrEmpty(this string argumentValue, string argumentName)
        {
            Guard.ArgumentNotNullOrEmpty(argumentValue, argumentName);
        }
    }
}
