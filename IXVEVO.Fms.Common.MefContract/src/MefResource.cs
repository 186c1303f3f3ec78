/*
 * Serializable description of one unit of plugin work: the instruction and version to perform, the
 * action, identifiers, an update URI and a parameter collection. FullName and UniqueId build
 * composite keys from these fields.
 */
using System;
using System.Collections.ObjectModel;
using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Common.MefContract
{
    [Serializable]
    public class MefResource
    {
        /// <summary>
        /// Strings start empty and Method starts as None. InstructionVersion and PluginsUpdateUri
        /// stay null.
        /// </summary>
        public MefResource()
        {
            this.Instruction = "";
            this.Timestamp = "";
            this.WorkId = "";
            this.Method = Method.None;
            this.PluginsSettingId = "";
        }

        public string FullName
        {
            // Nulls become empty text, so Instruction "Scan" with a null version gives "Scan_".
            get { return (this.Instruction ?? "") + "_" + (this.InstructionVersion ?? ""); }
        }

        /// <summary>
        /// Keys the work by both identifiers, e.g. WorkId "w1" and setting "s2" give "w1_s2".
        /// </summary>
        public string UniqueId
        {
            get { return (this.WorkId ?? "") + "_" + (this.PluginsSettingId ?? ""); }
        }

        public string Instruction { get; set; }
        public string InstructionVersion { get; set; }
        public string Timestamp { get; set; }
        public string WorkId { get; set; }
        public string PluginsSettingId { get; set; }
        public Method Method { get; set; }

        public string PluginsUpdateUri { get; set;}

        /// <summary>
        /// The collection reference can't be replaced, but callers add and remove items through it.
        /// </summary>
        public Collection<DataValues> ParameterList { get { return this.ParamList; } }
        private Collection<DataValues> ParamList = new Collection<DataValues>();
    }
}
