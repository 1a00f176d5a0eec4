namespace Telneria.Models.Api.EquipmentModels.EquipmentSections
{
    /// <summary>How a section value is shown: read only, or editable as text or as a number.</summary>
    public enum DataType
    {
        READ_ONLY,
        EDITABLE_TEXT,
        EDITABLE_NUMBER
    }
}
