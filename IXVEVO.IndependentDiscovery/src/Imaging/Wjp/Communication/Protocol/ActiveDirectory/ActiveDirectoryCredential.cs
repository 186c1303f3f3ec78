namespace IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory
{
    using System;
    using IXVEVO.Imaging.Wjp.Communication.Protocol.Windows;

    /// <summary>
    /// Represents an ActiveDirectory credential.
    /// </summary>
    /// <remarks>
    /// <para>
    /// It is recommended that you use <see cref="ActiveDirectoryCredential(string, string)"/>
    /// to specify username and password rather than using the default constructor</para>
    /// </remarks>
    [Serializable]
    public class ActiveDirectoryCredential : WindowsCredential
    {
        /// <summary>
        /// Initializes a new instance of the ActiveDirectoryCredential class.
        /// </summary>
        public ActiveDirectoryCredential()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ActiveDirectoryCredential class.
        /// </summary>
        /// <param name="username">
        /// The non-qualified username. This username may not contain a backslash
        /// or be in the UPN format.
        /// </param>
        /// <param name="password">
        /// The password for the account specified by the username.
        /// </param>
        public ActiveDirectoryCredential(string username, string password) : base(username, password)
        {
        }
    }
}
