/*
 * Signals that a Bluetooth operation needs the adapter turned on, optionally wrapping the
 * underlying cause.
 */
using System;
using Bluetooth.dataModel;
using Bluetooth.utils;

namespace Bluetooth.exception
{
	public class BleNotEnabledException : BleException
	{
		public BleNotEnabledException() : base("Bluetooth is not enabled")
		{
		}
		
		public BleNotEnabledException(Exception e) : base("Bluetooth is not enabled", e)
		{
		}
	}
}
