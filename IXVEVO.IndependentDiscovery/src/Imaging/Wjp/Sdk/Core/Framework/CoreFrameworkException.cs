using System;
using System.Runtime.Serialization;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
  /// <summary>
  /// Represents generic fault-specific information for core framework.
  /// </summary>
  [Serializable]
  public class CoreFrameworkException : WjpException
  {

    #region public methods
    /// <summary>
    /// Constructor
    /// </summary>
    public CoreFrameworkException()
      : base()
    { }

    /// <summary>
    /// Constructor
    /// </summary>
    public CoreFrameworkException(String msg)
      : base(msg)
    {  }

    /// <summary>
    /// Constructor
    /// </summary>
    public CoreFrameworkException(String msg, Exception inner)
      : base(msg, inner)
    { }

    #endregion

    /// <summary>
    /// Serialization constructor
    /// </summary>
    protected CoreFrameworkException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }
  }

  /// <summary>
  /// Represents fault specific info when problems occur in EventRouter
  /// </summary>

  [Serializable]
  public class EventRouterPausedException : CoreFrameworkException
  {

    #region public methods
    /// <summary>
    /// Constructor
    /// </summary>
    public EventRouterPausedException()
      : base()
    { }

    /// <summary>
    /// Constructor
    /// </summary>
    public EventRouterPausedException(String msg)
      : base(msg)
    { }

    /// <summary>
    /// Constructor
    /// </summary>
    public EventRouterPausedException(String msg, Exception inner)
      : base(msg, inner)
    { }

    #endregion

    /// <summary>
    /// Serialization constructor
    /// </summary>
    protected EventRouterPausedException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    { }
  }
}
