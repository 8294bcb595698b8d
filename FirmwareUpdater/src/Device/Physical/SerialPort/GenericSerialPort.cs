using System;
using System.IO.Ports;
using FirmwareUpdater.Hardware;

namespace FirmwareUpdater.Device.Physical.SerialPort {
	public class GenericSerialPort : System.IO.Ports.SerialPort, ISerialPort {
		// create port with settings
		public GenericSerialPort(ISerialSettings settings) {
			ValidatePortName(settings.Name);
			PortName = settings.Name;
			BaudRate = settings.BaudRate;
			DataBits = settings.DataBits;
			StopBits = settings.StopBits;
			Parity = settings.Parity;
			Handshake = settings.HandShake;
			DtrEnable = settings.DtrEnable;
			RtsEnable = settings.RtsEnable;
			TurnPortPowerOff();
		}
	
		private static void ValidatePortName(string portName) {
			if (string.IsNullOrEmpty(portName))
				throw new ArgumentException("Missing port name");
			if (!DoesPortExist(portName))
				throw new ArgumentException(string.Format("The port {0} does not exist", portName));
		}
		
		private static bool DoesPortExist(string portName) {
			var portNames = GetPortNames();
			foreach (var name in portNames)
				if (name == portName)
					return true;
			return false;
		}
		
		/// <summary>
		/// Turns off the port's parasitic power.
		/// </summary>
		public void TurnPortPowerOff() {
			F6_SC.TurnPortPowerOff(PortName);
		}
		
		/// <summary>
		/// Disables the port's driver.
		/// </summary>
		public void TurnOffPortDriver() {
			F6_SC.PortDriverOff(PortName);
		}
		
		/// <summary>
		/// Turns the parasitic power on.
		/// </summary>
		public void TurnPortPowerOn() {
			F6_SC.TurnPortPowerOn(PortName);
		}
		
		/// <summary>
		/// Turns the driver on.
		/// </summary>
		public void TurnOnPortDriver() {
			F6_SC.TurnOnPortDriver(PortName);
		}
	
		// because ISerialPort holds, abstracts methods, hiding SerialPort methods, we need
		// to give ISerialPort access
		
		// this type of hiding works because explicit interface members
		// implementations cannot be accessed through a class instance, only through an
		// instance of the interface.
		event SerialDataReceivedEventHandler ISerialPort.DataReceived {
			add { DataReceived += value; }
			remove { DataReceived -= value; }
		}

		int ISerialPort.ReadTimeout {
			get { return ReadTimeout; }
			set { ReadTimeout = value; }
		}

		int ISerialPort.ReadBufferSize {
			get { return ReadBufferSize; }
			set { ReadBufferSize = value; }
		}

		int ISerialPort.WriteBufferSize {
			get { return WriteBufferSize; }
			set { WriteBufferSize = value; }
		}

		int ISerialPort.WriteTimeout {
			get { return WriteTimeout; }
			set { WriteTimeout = value; }
		}

		int ISerialPort.BaudRate {
			get { return BaudRate; }
			set { BaudRate = value; }
		}
		
		int ISerialPort.BytesToRead {
			get { return BytesToRead; }
		}

		string ISerialPort.PortName {
			get { return PortName; }
			set { PortName = value; }
		}
		
		void ISerialPort.Open() {
			Open();
		}

		int ISerialPort.Read(byte[] buffer, int offset, int count) {
			return Read(buffer, offset, count);
		}
		
		int ISerialPort.ReadByte() {
			return ReadByte();
		}

		void ISerialPort.Write(byte[] data, int offset, int count) {
			Write(data, offset, count);
		}
		
		void ISerialPort.Close() {
			Close();
		}
		
		void ISerialPort.DiscardOutBuffer() {
			DiscardOutBuffer();
		}
		
		void ISerialPort.DiscardInBuffer() {
			DiscardInBuffer();
		}
	}
}
