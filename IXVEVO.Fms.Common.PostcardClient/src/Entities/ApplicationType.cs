/*
 * Maps integer application ids to a fixed set of shared ApplicationType instances, so callers can
 * compare the results by reference. The private constructor means the two static fields are the
 * only instances that exist.
 */
using System.Collections.Generic;

namespace IXVEVO.Fms.Common.PostcardClient.Entities
{
    public sealed class ApplicationType
    {
        public static readonly ApplicationType AvatarRegistration = new ApplicationType(1);
        public static readonly ApplicationType Other = new ApplicationType(0);

        private ApplicationType(int applicationId)
        {
            ApplicationId = applicationId;
        }

        public int ApplicationId
        {
            get; private set;
        }

        /// <summary>
        /// Given an applicationId, return the corresponding ApplicationType object.
        /// </summary>
        public static ApplicationType GetApplicationType(int applicationId)
        {
            // The candidate list is rebuilt on every call. Id 1 yields AvatarRegistration and 0
            // yields Other; any other id, such as 5, also falls back to Other.
            List<ApplicationType> applicationTypelist = new List<ApplicationType>();
            applicationTypelist.Add(AvatarRegistration);
            applicationTypelist.Add(Other);
            foreach (var applicationType in applicationTypelist)
            {
                if (applicationType.ApplicationId == applicationId)
                {
                    return applicationType;
                }
            }
            return Other;
        }
    }
}
