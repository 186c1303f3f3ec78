/*
 * Holds a pass or fail flag together with its error messages. Both are set once in the
 * constructor, and the list is kept exactly as passed in.
 */
using System.Collections.Generic;

namespace IXVEVO.Fms.Proxy.Common
{
    public class ValidationResult
    {
        private bool _result;
        private IList<string> _errorMessages;

        public bool Result
        {
            get { return this._result; }
        }

        public IList<string> ErrorMessages
        {
            get { return this._errorMessages; }
        }

        public ValidationResult( bool result, IList<string> errorMessages )
        {
           this._result = result;
           this._errorMessages = errorMessages;
        }
    }
}
