/*
 * Wraps the abstract send and receive hooks in protected helpers, so subclasses implement
 * DoSendMessage and DoReceiveMessage while callers use SendMessage and ReceiveMessage.
 */
using FirmwareUpdater.Messages;

namespace FirmwareUpdater.Device.Physical {
	public abstract class AbstractFirmwareProtocol {
		protected abstract void DoReceiveMessage(CommandKind receivedCommand, out byte[] request);
		protected abstract void DoSendMessage(object message);
		
		protected AbstractFirmwareProtocol() {
			// no code
		}
		
		protected void SendMessage(byte[] message) {
			DoSendMessage(message);
		}
		
		protected byte[] ReceiveMessage(CommandKind receivedCommand) {
			byte[] request;
			DoReceiveMessage(receivedCommand, out request);
			return request;
		}
	}
}
