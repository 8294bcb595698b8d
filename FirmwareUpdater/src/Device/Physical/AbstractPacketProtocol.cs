/*
 * Reads and writes framed device packets over a byte transport that subclasses supply through
 * ReadData, ReadByte and WriteData. A caller first polls for a single command byte with
 * WasStartUploadCommandReceived or WasCommandReceived. It then passes that command to
 * ReceiveMessage, which reads the length, the payload and, when the shared Manager checksum state
 * is enabled, a checksum, and rebuilds the whole packet. Sending accepts only a byte array and
 * writes it unchanged.
 */
using System;
using System.IO.Ports;
using System.Text;
using FirmwareUpdater.Firmware;
using FirmwareUpdater.Messages;
using FirmwareUpdater.Utilities;

namespace FirmwareUpdater.Device.Physical {
	public abstract class AbstractPacketProtocol : AbstractFirmwareProtocol {
		protected abstract void ReadData(byte[] data);
		
		protected abstract byte ReadByte(int timeoutMs);
		
		protected abstract void WriteData(byte[] data);
		
		/// <summary>
		/// Commands sent by the device to initiate the uploading process
		/// </summary>
		public readonly CommandKind[] UploadCommands = { CommandKind.StartUpload, CommandKind.StartUploadSdi };
		
		/// <summary>
		/// All the commands that the device may send
		/// </summary>
		public readonly CommandKind[] Commands = {
				CommandKind.MoreProgramData, CommandKind.ProgramDataOk, CommandKind.IdentifyFlashOk,
				CommandKind.DeviceInfo, CommandKind.BootPassword, CommandKind.ProgramDataError,
				CommandKind.ProgramDataVerifyError, CommandKind.ProgramDataChecksumError,
				CommandKind.ProgramDataRetry, CommandKind.ProgramDataAddressError,
				CommandKind.IdentifyFlashError, CommandKind.Unknown, CommandKind.Terminate
			};
		
		private byte[] ReadData(int size) {
			var result = new byte[size];
			ReadData(result);
			return result;
		}
		
		private ushort ReadChecksum() {
			return ReadU16();
		}
		
		/// <summary>
		/// Expects the command byte to be consumed already, so reading starts at the two length
		/// bytes. For example, if GetWord gives 4, the packet is 3 + 4 + 2 = 9 bytes: the command,
		/// both length bytes, four data bytes and two checksum bytes.
		/// </summary>
		private void ReadPacket(CommandKind receivedCommand, out byte[] packet) {
			var commandKindByte = (byte) receivedCommand;
			var lengthBytes = ReadData(2);
			var lengthLow = lengthBytes[0];
			var lengthHigh = lengthBytes[1];
			
			byte[] data;
			var dataLength = MiscUtils.GetWord(lengthLow, lengthHigh);
			if (dataLength > 0) {
				data = new byte[dataLength];
				ReadData(data);
			} else {
				data = null;
				// An empty payload before programming has started turns checksum checking off, so
				// this same packet then reads no checksum bytes.
				if (!Manager.Instance.HasProgrammingStarted)
					Manager.Instance.Checksum = ChecksumState.Disabled;
			}
			
			// The two trailing checksum bytes are always allocated; they stay zero when no
			// checksum is read.
			packet = new byte[3 + dataLength + 2];
			var checksumPos = 3;
			packet[0] = commandKindByte;
			packet[1] = lengthLow;
			packet[2] = lengthHigh;
			if (data != null) {
				Array.Copy(data, 0, packet, checksumPos, data.Length);
				checksumPos += data.Length;
			}
			
			if (Manager.Instance.Checksum == ChecksumState.Enabled) {
				var checksum = ReadChecksum();
				// CompareChecksum sees the packet before the checksum is copied in, so its last
				// two bytes are still zero here.
				if (!PacketFormat.CompareChecksum(packet, checksum)) {
					throw new Exception("The checksum of the received packet not correct!");
				} else {
					// Uses the same BitConverter conversion as ReadU16, so the bytes are stored in
					// the order they arrived.
					var checkBytes = BitConverter.GetBytes(checksum);
					Array.Copy(checkBytes, 0, packet, checksumPos, checkBytes.Length);
				}
			}
		}
		
		private void SendPacket(byte[] bytePacket) {
			WriteData(bytePacket);	
		}
		
		/// <summary>
		/// Anything other than a byte array throws here; a null request is already rejected in
		/// DoSendMessage.
		/// </summary>
		private void SendPacket(object packet) {
			var bytePacket = packet as byte[];
			if (bytePacket == null)
				throw new ArgumentException("SendPacket:packet is null or not byte[]");
			SendPacket(bytePacket);
		}
	
		protected override void DoReceiveMessage(CommandKind receivedCommand, out byte[] request) {
			ReadPacket(receivedCommand, out request);
		}
		
		protected override void DoSendMessage(object request) {
			if (request == null)
				throw new ArgumentException("SendRequest:request");
			
			SendPacket(request);
		}
		
		public bool WasStartUploadCommandReceived(int totalTimeoutMs, int commandTimeoutMs, out CommandKind receivedCommand) {
			return WasCommandReceived(UploadCommands, totalTimeoutMs, commandTimeoutMs, out receivedCommand);
		}
		
		public bool WasCommandReceived(int totalTimeoutMs, int commandTimeoutMs, out CommandKind receivedCommand) {
			return WasCommandReceived(Commands, totalTimeoutMs, commandTimeoutMs, out receivedCommand);
		}
		
		private bool WasCommandReceived(CommandKind[] commands,
		                           int totalTimeoutMs, int commandTimeoutMs, out CommandKind receivedCommand) {
			var totalTimeoutStarted = DateTime.Now;
			
			// The do-while makes at least one attempt even when totalTimeoutMs is zero. Each
			// attempt can wait up to commandTimeoutMs, so the total wait can exceed totalTimeoutMs
			// by up to one command timeout.
			do {
				if (WasCommandReceived(commandTimeoutMs, commands, out receivedCommand))
					return true;
			} while (!IsExpired(totalTimeoutStarted, totalTimeoutMs));
			
			/* Given total timeout expired while waiting for the command */
			return false;
		}

		public static bool IsExpired(DateTime time, int timeoutMs) 
		{
			// True once at least timeoutMs milliseconds have passed since time.
			return ((DateTime.Now - time).TotalMilliseconds >= timeoutMs);
		}
		
		private bool WasCommandReceived(int timeoutMs, CommandKind[] commands, out CommandKind receivedCommand) {
			if (commands == null || commands.Length == 0)
				throw new ArgumentException("WasCommandReceived: expectedCommands");
			
			// Callers see 0 whenever this returns false.
			receivedCommand = (CommandKind) 0;
			
			try {
				// A byte not in the list is consumed and dropped, and a FirmwareTimeoutException
				// counts as no command, so the caller's loop simply tries again.
				var received = ReadByte(timeoutMs);
				var index = Array.IndexOf(commands, (CommandKind) received);
				if (index > -1) {
					receivedCommand = (CommandKind) received;
					return true;
				}
			} catch (FirmwareTimeoutException) {
				// ignore
			}
			return false;
		}
		
		private ushort ReadU16() {
			var bytes = new byte[2];
			ReadData(bytes);
			// BitConverter decodes in host byte order.
			return BitConverter.ToUInt16(bytes, 0);
		}
	}
}
