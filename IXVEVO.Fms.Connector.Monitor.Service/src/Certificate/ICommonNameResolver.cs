namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    public interface ICommonNameResolver
    {
        /// <summary>
        /// Takes no input; the implementation decides the name.
        /// </summary>
        string Resolve();
    }
}
