/*
 * Holds a device's address as text and as a 64-bit number, its name and a service Guid.
 */
using System;

namespace Virtual_UART_Client
{
	public class AdvertisementWatcherInformation
	{
		public String BluetoothDeviceAddrss_string { get; set; }

		public String Name { get; set; }

		public Guid ServiceUuid { get; set; }

		public UInt64 BluetoothDeviceAddrss_ulong { get; set; }

		/// <summary>
		/// Resets all four properties to their defaults so the instance can be reused.
		/// </summary>
		public void Clear()
		{
			BluetoothDeviceAddrss_string = null;
			Name = null;
			ServiceUuid = Guid.Empty;
			BluetoothDeviceAddrss_ulong = 0;
		}
	}
}
