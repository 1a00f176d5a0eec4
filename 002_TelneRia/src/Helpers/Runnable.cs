namespace Telneria.Helpers
{
    /// <summary>
    /// A guard that runs a callback for an argument only when its own condition holds (e.g. a
    /// permission).
    /// </summary>
    public interface Runnable<in T>
    {
        void Run(Callback o, T arg);
    }
}
