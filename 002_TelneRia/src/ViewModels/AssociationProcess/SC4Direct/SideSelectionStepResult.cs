/*
 * Holds what SideSelectionStepViewModel's loading chain gathers: the device configuration and
 * backbone, each equipment referenced by a data source, the device model list and the alarm types.
 * Its lookups scan the lists linearly by guid. DeviceModels must be set before HasDeviceModel or
 * GetDeviceModel is called.
 */
using Telneria.Models.Api;
using Telneria.Models.Api.Configuration;
using Telneria.Models.Api.EquipmentModels;
using System;
using System.Collections.Generic;

namespace Telneria.ViewModels.AssociationProcess.SC4Direct
{
    public class SideSelectionStepResult
    {
        /// <summary>
        /// Starts with an empty equipment list so LoadAssociatedEquipment can add to it; the other
        /// properties stay null until they are loaded.
        /// </summary>
        public SideSelectionStepResult()
        {
            AssociatedEquipment = new List<Equipment>();
        }

        public List<Equipment> AssociatedEquipment { get; set; }
        public Configuration DevConfiguration { get; set; }
        public ConfigurationBackbone DevConfigurationBackbone { get; set; }
        public SimpleList<DeviceModel> DeviceModels { get; set; }
        public SimpleList<AlarmType> AlarmTypes { get; set; }

        /// <summary>
        /// Calls Equals on the argument, so a null guid throws instead of returning false.
        /// </summary>
        public bool HasEquipmentData(String equipmentGuid)
        {
            foreach (var element in AssociatedEquipment)
            {
                if (equipmentGuid.Equals(element.core.guid))
                {
                    return true;
                }
            }
            return false;
        }

        public Equipment GetEquipment(String equipmentGuid)
        {
            foreach (var element in AssociatedEquipment)
            {
                if (equipmentGuid.Equals(element.core.guid))
                {
                    return element;
                }
            }
            return null;
        }

        public bool HasDeviceModel(String deviceModel)
        {
            foreach (var model in DeviceModels.list)
            {
                if (model.guid.Equals(deviceModel))
                {
                    return true;
                }
            }
            return false;
        }

        public DeviceModel GetDeviceModel(String deviceModel)
        {
            foreach (var model in DeviceModels.list)
            {
                if (model.guid.Equals(deviceModel))
                {
                    return model;
                }
            }
            return null;
        }
    }
}
