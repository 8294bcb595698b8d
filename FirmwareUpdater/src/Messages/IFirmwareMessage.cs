/*
 * Common contract for messages: a data length and a byte encoding.
 */
namespace FirmwareUpdater.Messages
{
    public interface IFirmwareMessage
    {
        int DataLength { get; }
        byte[] Serialize();
    }
}
