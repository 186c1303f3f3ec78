using System.Collections.Generic;

namespace IXVEVO.Fms.Common.Code.EventRouter
{
    /// <summary>
    /// Base class of the events published through an event router. Its named values are what an
    /// EventFilter matches on; a name that was never set reads as null.
    /// </summary>
    public abstract class FmsEvent
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string this[string name]
        {
            get
            {
                string value;
                return values.TryGetValue(name, out value) ? value : null;
            }
            set
            {
                values[name] = value;
            }
        }
    }
}
