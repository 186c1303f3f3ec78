namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// One contact person reported in CloudProxyInformation.ContactInfo.
    /// </summary>
    public class Contact
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string EmailAddress { get; set; }

        public string Version { get; set; }

        public PhoneNumber[] PhoneNumbers { get; set; }
    }
}
