/*
 * Tests whether an OID string falls under a stored table OID, matching it case-insensitively at
 * the start of the string.
 */
using System;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.CommunicationLibrary {

    /// <summary>
    /// Decides whether an OID belongs under a table by plain string prefix.
    /// </summary>
    public class TableObjectIdentifier {
        private readonly string objectId;

        public TableObjectIdentifier(string objectIdentifier) {
            objectId = objectIdentifier;
        }

        public bool IsInTable(string objectIdentifier) {
            Guard.ArgumentNotNullOrWhiteSpace(objectIdentifier, "objectIdentifier");
            int index = objectIdentifier.IndexOf(objectId, 0, StringComparison.OrdinalIgnoreCase);
            if (index == -1) {
                return false;
            }
            if (index == 0) {
                return objectIdentifier.Length == objectId.Length
                    || objectIdentifier[objectId.Length] == '.'
                    || objectId.EndsWith(".", StringComparison.Ordinal);
            }
            // A match found later in the string is rejected.
            return false;
            
        }
    }
}
