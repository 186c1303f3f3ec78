// Stand-in for the discovery core's credential types (IXVEVO.Imaging.Wjp.Sdk.Core.Framework).
using System;
using System.Collections.Generic;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>A credential the core may try against a device.</summary>
    [Serializable]
    public abstract class Credential
    {
    }

    [Serializable]
    public class CredentialList : List<Credential>
    {
    }
}
