/*
 * Decodes network status and network scan answers from the device. NetworkInfoMessage handles two
 * protocol versions: version 1 reports either a cell or a Wi-Fi connection with optional signal
 * quality values, while version 0 carries only cell data in a different field order.
 * NetworkScanMessage requests a scan of a given type and returns lists of visible cells and Wi-Fi
 * networks.
 */
using System;
using Bluetooth.dataModel;
using Bluetooth.exception;
using Bluetooth.utils;
using Syroot.BinaryData;
using static Bluetooth.utils.StringExtensions;
using static Bluetooth.utils.StreamUtils;

namespace Bluetooth.message
{
	internal class NetworkInfoMessage : BleMessage<NetworkInfo>
	{
		internal override MessageCode QueryCode => MessageCode.READ_NETWORK_INFO_REQ;
		
		internal override MessageCode AnswerCode => MessageCode.READ_NETWORK_INFO_ANS;
		protected override byte QueryMaxVersion => 1;
		protected override byte AnswerMaxVersion => 1;

		public NetworkInfoMessage(BleDevice device) : base(device)
		{
		}

		protected override void Compose(byte version, params object[] data)
		{
			// Only the version-1 query carries the requested network type from data[0]; older
			// versions always send AUTO and ignore data.
			var type = version == QueryMaxVersion ? (NetworkInfo.NetworkType) data[0] : NetworkInfo.NetworkType.AUTO;
			_queryBuffer.WriteByte((int) type);
		}
		
		protected override NetworkInfo Parse(byte version)
		{
			// Version 1 answers use the extended layout; any lower version falls back to the
			// cell-only layout.
			return version == AnswerMaxVersion ? ParseV1() : ParseV0();
		}

		private NetworkInfo ParseV1()
		{
			var modemOk = _answerBuffer.ReadBoolean();
			// A signed byte of 127 marks an unknown signal strength and becomes null.
			int? strength = _answerBuffer.ReadSByte();
			if (strength == 127) strength = null;
			
			var simReady = _answerBuffer.ReadBoolean();
			var state = _answerBuffer.ReadByte().ToEnum<NetworkInfo.TransmissionState>();
			var network = _answerBuffer.ReadByte().ToEnum<NetworkInfo.NetworkType>();
			// Only CELL and WIFI have layouts; any other type, such as AUTO, throws a
			// ParseException.
			switch (network)
			{
				case NetworkInfo.NetworkType.CELL:
					var mcc = _answerBuffer.ReadUInt16();
					var mnc = _answerBuffer.ReadUInt16();
					var lac = _answerBuffer.ReadUInt16();
					var cid = _answerBuffer.ReadUInt32();
					var cellType = _answerBuffer.ReadByte().ToEnum(Cell.CellType.UNKNOWN);
					// Each quality value is optional; the pattern turns a present signed byte into
					// int and an absent one into null.
					var rsrq = _answerBuffer.ReadOpt(StreamUtils.ReadSByte) is { } rsrqTmp ? (int) rsrqTmp : (int?) null;
					var rsrp = _answerBuffer.ReadOpt(StreamUtils.ReadSByte) is { } rsrpTmp ? (int) rsrpTmp : (int?) null;
					var snr = _answerBuffer.ReadOpt(StreamUtils.ReadSByte) is { } snrTmp ? (int) snrTmp : (int?) null;

					var cell = new Cell(mcc, mnc, lac, cid, strength, cellType, rsrq, rsrp, snr);
					return new NetworkInfo(modemOk, network, cell, null, simReady, state);
				
				case NetworkInfo.NetworkType.WIFI:
					var ssid = _answerBuffer.ReadString();
					var bssid = _answerBuffer.ReadMac();
					var ip = _answerBuffer.ReadIp();
					var ipMode = _answerBuffer.ReadByte().ToEnum<WifiSettings.IpModeType>();

					var wifi = new WifiInfo(ssid, strength, bssid, ip, ipMode);
					return new NetworkInfo(modemOk, network, null, wifi, simReady, state);
				
				default:
					throw new ParseException($"Unsupported Network type: {network}");
			}
		}

		private NetworkInfo ParseV0()
		{
			var mcc = _answerBuffer.ReadUInt16();
			var mnc = _answerBuffer.ReadUInt16();
			var lac = _answerBuffer.ReadUInt16();
			var cid = _answerBuffer.ReadUInt32();
			// Version 0 sends strength as an unsigned magnitude that is negated, so a byte of 85
			// gives -85.
			int? strength = -_answerBuffer.Read1Byte();
			var modemOk = _answerBuffer.ReadBoolean();
			var simOk = _answerBuffer.ReadByte();
			// The status byte accepts only 0, 1 or 2; any other value throws
			// ArgumentOutOfRangeException.
			var status = simOk switch
			{
				0 => NetworkInfo.TransmissionState.COM_NOT_OK,
				1 => NetworkInfo.TransmissionState.COM_OK,
				2 => NetworkInfo.TransmissionState.COM_ABSENT,
				_ => throw new ArgumentOutOfRangeException()
			};

			var cellType = _answerBuffer.ReadByte().ToEnum(Cell.CellType.UNKNOWN);
			
			var cell = new Cell(mcc, mnc, lac, cid, strength, cellType);
			// Version 0 carries no network type, so CELL is assumed.
			return new NetworkInfo(true, NetworkInfo.NetworkType.CELL, cell, null, modemOk, status);
		}
	}

	internal class NetworkScanMessage : BleMessage<NetworkScan>
	{
		internal override MessageCode QueryCode => MessageCode.DO_NETWORK_SCAN_REQ;
		internal override MessageCode AnswerCode => MessageCode.DO_NETWORK_SCAN_ANS;

		public NetworkScanMessage(BleDevice device) : base(device)
		{
		}
		
		protected override void Compose(byte version, params object[] data)
		{
			var scanType = (NetworkScan.NetworkScanType) data[0];
			_queryBuffer.WriteByte((int) scanType);
		}

		protected override NetworkScan Parse(byte version)
		{
			// Cells follow the version-1 cell layout, except that strength is a raw signed byte
			// with no 127 marker.
			var cells = _answerBuffer.ReadArray(_ =>
			{
				var mcc = _.ReadUInt16();
				var mnc = _.ReadUInt16();
				var lac = _.ReadUInt16();
				var cid = _.ReadUInt32();
				var strenght = (int?) _.ReadSByte();
				var cellType = _.ReadByte().ToEnum(Cell.CellType.UNKNOWN);

				var rsrq = _.ReadOpt(StreamUtils.ReadSByte) is { } rsrqTmp ? (int) rsrqTmp : (int?) null;
				var rsrp = _.ReadOpt(StreamUtils.ReadSByte) is { } rsrpTmp ? (int) rsrpTmp : (int?) null;
				var snr = _.ReadOpt(StreamUtils.ReadSByte) is { } snrTmp ? (int) snrTmp : (int?) null;

				return new Cell(mcc, mnc, lac, cid, strenght, cellType, rsrq, rsrp, snr);
			});
			
			// Each Wi-Fi entry is an SSID string followed by a signed strength byte.
			var wifis = _answerBuffer.ReadArray(_ => new Wifi(_.ReadString(), (int?) _.ReadSByte()));

			return new NetworkScan(cells, wifis);
		}
	}
}
