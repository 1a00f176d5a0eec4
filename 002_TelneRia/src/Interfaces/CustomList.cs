namespace Telneria.Interfaces
{
    /// <summary>
    /// A view that a view model tells of each new batch of items it loaded.
    /// </summary>
    public interface CustomList<T>
    {
        void OnNotify(T o);
    }
}
