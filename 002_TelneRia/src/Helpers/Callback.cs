namespace Telneria.Helpers
{
    /// <summary>
    /// A call back with no argument, run when an operation ends.
    /// </summary>
    public delegate void Callback();

    /// <summary>
    /// A call back that hands one value to its caller.
    /// </summary>
    public delegate void Callback<in T>(T value);
}
