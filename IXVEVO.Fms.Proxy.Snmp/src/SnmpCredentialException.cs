using System;
using System.Diagnostics.CodeAnalysis;

namespace IXVEVO.Fms.Proxy.Snmp
{
  /// <summary>
  /// Raised when the host answers ping but not SNMP, which suggests bad credentials.
  /// </summary>
  [Serializable]
  [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors")]
  public class SnmpCredentialException : Exception
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SnmpCredentialException"/> class.
    /// </summary>
    public SnmpCredentialException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SnmpCredentialException"/> class.
    /// </summary>
    /// <param name="message">A <see cref="T:System.String"></see> that describes the error.</param>
    public SnmpCredentialException(string message)
        : base(message)
    {
    }
  }
}
