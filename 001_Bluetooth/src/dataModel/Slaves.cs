using System.Collections.Generic;
using System.Linq;
using Bluetooth.dataModel.Slave;
using Bluetooth.utils;

namespace Bluetooth.dataModel
{
    /// <summary>
    /// The devices a board drives on its bus, as the board reports them.
    /// </summary>
    public class Slaves : IBleData
    {
        public List<Device> SlaveList { get; } = new List<Device>();

        public Slaves AddSlave(Device slave)
        {
            SlaveList.Add(slave);
            return this;
        }

        /// <returns>the first thermostat found, or null</returns>
        public Device GetThermostat()
        {
            return SlaveList.OfType<Thermostat>().FirstOrDefault();
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true);
        }
    }
}

namespace Bluetooth.dataModel.Slave
{
    public abstract class Device
    {
        public int Manufacturer { get; }
        public int Model { get; }

        protected Device(int manufacturer, int model)
        {
            Manufacturer = manufacturer;
            Model = model;
        }

        /// <summary>
        /// Builds the slave a board reports by its two identifying bytes; the only slave a board
        /// reports is its thermostat.
        /// </summary>
        public static Device Build(byte manufacturer, byte model)
        {
            return new Thermostat(manufacturer, model);
        }

        public override string ToString()
        {
            return ObjectUtils.ToString(this, true);
        }
    }

    public class Thermostat : Device
    {
        public Thermostat(int manufacturer, int model) : base(manufacturer, model)
        {
        }
    }
}
