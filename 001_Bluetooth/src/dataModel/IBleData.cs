namespace Bluetooth.dataModel
{
    /// <summary>
    /// Marks what an answer message parses into.
    /// </summary>
    public interface IBleData
    {
    }
}
