namespace Newtonsoft.Json
{
    /// <summary>
    /// Caller-supplied buffer pool: Rent returns an array of at least minimumLength, and Return
    /// gives it back.
    /// </summary>
    public interface IArrayPool<T>
    {
        T[] Rent(int minimumLength);

        void Return(T[] array);
    }
}
