/*
 * Marks a reply by the command kind it answers.
 */
namespace FirmwareUpdater.Messages
{
    public interface IFirmwareReply : IFirmwareMessage
    {
        CommandKind AssociatedKind { get; }
    }
}
