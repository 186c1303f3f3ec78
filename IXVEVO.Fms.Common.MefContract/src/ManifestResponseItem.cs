/*
 * XML-serializable manifest entry that names an instruction, its version, a primary plugin and the
 * names of its dependencies.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IXVEVO.Fms.Common.MefContract
{
    [Serializable]
    public class ManifestResponseItem
    {
        /// <summary>
        /// Joins instruction and version with an underscore, so "Scan" with a null version gives
        /// "Scan_". Being get-only, XmlSerializer does not write it.
        /// </summary>
        public string FullName
        {
            get { return this.Instruction + "_" + this.InstructionVersion; }
        }

        public string Instruction { get; set; }
        public string InstructionVersion { get; set; }
        public string PrimaryPlugin { get; set; }

        /// <summary>
        /// Serializes as a DependencyList element holding one Name element per entry.
        /// </summary>
        [XmlArray("DependencyList")]
        [XmlArrayItem("Name")]
        public List<string> DependencyList { get; set; }
    }
}
