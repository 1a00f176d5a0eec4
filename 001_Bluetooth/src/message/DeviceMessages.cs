/*
 * Implements the request and answer pairs for device properties, operating modes and Wi-Fi setup.
 * Each class names its query and answer codes; Compose writes the caller's data arguments into
 * _queryBuffer, and Parse decodes _answerBuffer into a data model. Some classes keep state from
 * Compose that Parse needs, so both must run on the same instance in that order. Classes deriving
 * from OkMessage reuse its Parse and define only what is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bluetooth.dataModel;
using Bluetooth.exception;
using Bluetooth.utils;
using Syroot.BinaryData;
using static Bluetooth.utils.StringExtensions;
using static Bluetooth.utils.StreamUtils;

namespace Bluetooth.message
{
	#region Info
	
	internal class PropertiesMessage : BleMessage<DeviceProperties>
	{
		/// <summary>
		/// Maps each requested property id to the DataType used to decode its answer value; Compose
		/// fills it and Parse reads it.
		/// </summary>
		protected Dictionary<int, DataType> ReqProperties = new Dictionary<int, DataType>();

		public PropertiesMessage(BleDevice device) : base(device)
		{
		}

		internal override MessageCode QueryCode => MessageCode.READ_PROPERTIES_REQ;

		internal override MessageCode AnswerCode => MessageCode.PROPERTIES_ANS;
		
		protected override byte AnswerMaxVersion => 2;

		protected override void Compose(byte version, params object[] data)
		{
			// With no arguments, a single zero byte requests every property and ReqProperties is
			// left unchanged.
			if (data.Length == 0)
			{
				_queryBuffer.WriteByte(0);// Request All
			}
			else
			{
				// data[0] must be a Dictionary<int, DataType>; it is sent as a UInt16 count
				// followed by one UInt16 id per entry, and kept so Parse can type the answers.
				Dictionary<int, DataType> properties = (Dictionary<int, DataType>) data[0];
				_queryBuffer.WriteUInt16(properties.Count);
				foreach (var (id, dataType) in properties)
				{
					_queryBuffer.WriteUInt16(id);
				}

				ReqProperties = properties;
			}
		}

		/*
		 * [UTC Timestamp] var [TIMEZONE OFFSET] var [properties count] const [...data]
			[[propertyID] var [payload] bytes N] const
		 */
		protected override DeviceProperties Parse(byte version)
		{
			// Only answer version 2 is understood; any other version throws.
			if (version != 2)
			{
				throw new ParseException("No Properties message found");
			}
			
			// The raw answer is captured before decoding and passed into the result alongside the
			// parsed values.
			var raw = GetRawAnswerMessage();
			
			var timestamp = _answerBuffer.ReadDateTime();
			var timeZoneOffset = _answerBuffer.Read1Byte();
			var propertyCount = _answerBuffer.ReadUInt16();

			var properties = new Dictionary<int, KeyValuePair<DataType, object>>();

			for (int i = 0; i < propertyCount; ++i)
			{
				var id = _answerBuffer.ReadUInt16();
				// Ids with no recorded type, which after a request-all is every id, are read as
				// DataType.NULL; an entry whose value reads back as null is dropped, and a
				// repeated id throws from Dictionary.Add.
				var dataType = ReqProperties.GetValueOrDefault(id, DataType.NULL);
				var data = _answerBuffer.ReadVariableLenType(dataType);
				
				if (data != null)
				{
					properties.Add(id, new KeyValuePair<DataType, object>(dataType, data));
				}
			}

			return new DeviceProperties(timestamp, timeZoneOffset, properties, raw);
		}
	}

	/// <summary>
	/// Sends property values but keeps the inherited answer code and Parse, so the reply is decoded
	/// as a properties answer with the types recorded here.
	/// </summary>
	internal class SetPropertiesMessage : PropertiesMessage
	{
		public SetPropertiesMessage(BleDevice device) : base(device)
		{
		}

		internal override MessageCode QueryCode => MessageCode.WRITE_PROPERTIES_REQ;

		protected override void Compose(byte version, params object[] data)
		{
			if (data.Length == 0)
			{
				throw new ParseException("Set PropertiesMessage, no arguments found");
			}

			var properties = (IDictionary<int, KeyValuePair<DataType, object>>) data[0];
			_queryBuffer.WriteUInt16(properties.Count);
			// data[0] must implement IDictionary<int, KeyValuePair<DataType, object>>; each entry
			// goes out as a UInt16 id followed by its value, encoded according to its DataType.
			foreach (var (id, (dataType, value)) in properties)
			{
				_queryBuffer.WritePair<BinaryStream, int, object>(
					new KeyValuePair<int, object>(id, value),
					StreamUtils.WriteUInt16,
					(stream, val) => stream.WriteVariableLenType(val, dataType));

				// Records the type for the inherited Parse; composing twice on one instance throws
				// here because the id is already present.
				ReqProperties.Add(id, dataType);
			}
		}
	}
	
	#endregion
	#region Modes

	internal class ReadModeMessage : BleMessage<DeviceModes>
	{
		internal override MessageCode QueryCode => MessageCode.READ_MODES_REQ;

		internal override MessageCode AnswerCode => MessageCode.READ_MODES_ANS;

		public ReadModeMessage(BleDevice device) : base(device)
		{
		}

		protected override void Compose(byte version, params object[] data)
		{
			// NOP
		}

		protected override DeviceModes Parse(byte version)
		{
			// A one-byte count precedes that many pairs of a UInt16 mode id and a boolean state.
			var len = _answerBuffer.Read1Byte();
			return new DeviceModes(_answerBuffer.ReadMap<BinaryStream, DeviceModes.DeviceModeType, bool>
			(len,
				stream => stream.ReadUInt16Ex().ToEnum<DeviceModes.DeviceModeType>(),
				stream => stream.ReadBoolean()));
		}
	}
	
	/// <summary>
	/// Inherits OkMessage's answer handling, so the reply is a single OK code.
	/// </summary>
	internal class SetModeMessage : OkMessage
	{
		internal override MessageCode QueryCode => MessageCode.WRITE_MODES_REQ;
		protected override byte AnswerMaxVersion => 0;

		public SetModeMessage(BleDevice device) : base(device)
		{
		}
		
		protected override void Compose(byte version, params object[] data)
		{
			// Expects data as mode, boolean state, then a boxed long written as UInt32 (unboxing
			// any other type throws); the request ends with a zero parameter count.
			var mode = (DeviceModes.DeviceModeType) data[0];
			_queryBuffer.WriteUInt16((ushort) mode);
			
			_queryBuffer.WriteBoolean((Boolean) data[1]);
			_queryBuffer.WriteUInt32((long) data[2]);
			
			// 0 params
			_queryBuffer.WriteByte(0);
		}
	}
	#endregion
	#region Setup

	internal class WifiSetupMessage : BleMessage<WifiSettings>
	{
		/// <summary>
		/// Set by Compose and read by Parse: when true, the answer carries no test result.
		/// </summary>
		private bool _lastSetup;
		
		internal override MessageCode QueryCode => MessageCode.READ_WIFI_SETUP_REQ;
		internal override MessageCode AnswerCode => MessageCode.READ_WIFI_SETUP_ASN;
		
		public WifiSetupMessage(BleDevice device) : base(device)
		{
		}

		protected override void Compose(byte version, params object[] data)
		{
			_lastSetup = (Boolean) data[0];
			_queryBuffer.WriteBoolean(_lastSetup);
		}

		protected override WifiSettings Parse(byte version)
		{
			var ssid = _answerBuffer.ReadString();
			// The pre-shared key is a fixed 32 bytes, and a static IP follows only when the mode
			// is not DHCP.
			var psk = _answerBuffer.ReadBytes(32);

			var ipMode = _answerBuffer.ReadByte().ToEnum<WifiSettings.IpModeType>();
			var staticIp = ipMode != WifiSettings.IpModeType.DHCP ? _answerBuffer.ReadIp() : null;

			var status = WifiSettings.TestStatus.NEVER_DONE;
			WifiSettings.ErrorType? error = null;
			
			// When _lastSetup is false, a status byte follows, and an error code only after ERROR,
			// with UNKNOWN as the fallback; otherwise status stays NEVER_DONE and error stays
			// null.
			if (!_lastSetup)
			{
				status = _answerBuffer.ReadByte().ToEnum<WifiSettings.TestStatus>();
				if (status == WifiSettings.TestStatus.ERROR)
				{
					error = _answerBuffer.ReadUInt16Ex().ToEnum(WifiSettings.ErrorType.UNKNOWN);
				}
			}
			
			return new WifiSettings(ssid, psk, ipMode, staticIp, status, error);
		}
	}
	
	internal class WriteWifiSetupMessage : OkMessage
	{
		internal override MessageCode QueryCode => MessageCode.WRITE_WIFI_SETUP_REQ;

		public WriteWifiSetupMessage(BleDevice device) : base(device)
		{
		}

		protected override void Compose(byte version, params object[] data)
		{
			
			// data[0] holds the settings and data[1] a boolean written last; StaticIp must be set
			// for non-DHCP modes and is sent only then, matching the read layout.
			var settings = (WifiSettings) data[0];
			
			_queryBuffer.WriteString(settings.Ssid);
			_queryBuffer.WriteString(settings.Password);

			_queryBuffer.WriteByte((byte) settings.IpMode);
			
			if(settings.IpMode != WifiSettings.IpModeType.DHCP)
				_queryBuffer.WriteIp(settings.StaticIp!);
			
			_queryBuffer.WriteBoolean((Boolean) data[1]);
		}
	}
	
	#endregion
}
