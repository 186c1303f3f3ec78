/*
 * Carries a user's Okay-or-Cancel choice together with an accompanying string value.
 */
namespace IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad
{
    public class OkayCancelResponsePayLoad
    {
        public bool IsOkaySelected { get; set; }
        public string StringValue { get; set; }
    }
}
