namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// A single number kept as text, so its formatting stays as given.
    /// </summary>
    public class PhoneNumber
    {
        public string Number { get; set; }
    }
}
