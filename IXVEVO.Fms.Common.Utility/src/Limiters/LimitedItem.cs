namespace IXVEVO.Fms.Common.Utility.Limiters
{
    /// <summary>
    /// An item that holds a place in a rate limiter until it is released.
    /// </summary>
    public class LimitedItem<T>
    {
        public LimitedItem(T data)
        {
            this.Data = data;
        }

        public T Data { get; }
    }
}
