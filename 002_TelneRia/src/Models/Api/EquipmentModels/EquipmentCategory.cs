/*
 * Holds a category's name, GUID and raw sales unit; SalesUnitOfMeasure maps exactly "LITRE" to "L"
 * and every other value, null included, to "#".
 */
using System;

namespace Telneria.Models.Api.EquipmentModels
{
    public class EquipmentCategory
    {

        public String categoryGuid;
        public String name;
        public String salesUnitOfMeasure;

        public EquipmentCategory(String _name, String _categoryGuid, String _salesUnitOfMeasure)
        {
            name = _name;
            categoryGuid = _categoryGuid;
            salesUnitOfMeasure = _salesUnitOfMeasure;
        }

        public String SalesUnitOfMeasure
        {
            get => salesUnitOfMeasure == "LITRE" ? "L" : "#";
        }
    }
}
