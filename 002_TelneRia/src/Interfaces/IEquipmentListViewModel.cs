namespace Telneria.Interfaces
{
    /// <summary>
    /// A list of equipment that an equipment page opened from it refreshes when it closes.
    /// </summary>
    public interface IEquipmentListViewModel
    {
        void Refresh();
    }
}
