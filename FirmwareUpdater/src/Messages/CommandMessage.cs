/*
 * Defines the command codes, each carried as its enum value. It also defines the command
 * interface, which adds a code to the shared length and serialize contract.
 */
namespace FirmwareUpdater.Messages
{
    /// <summary>
    /// Values are distinct, so casting a received byte gives at most one member; a byte with no
    /// member, such as 0x34, gives an unnamed value rather than Unknown.
    /// </summary>
    public enum CommandKind
    {
        StartUpload = 0x3E,
        StartUploadSdi = 0x31,
        Unknown = 0x36,
        MoreProgramData = 0x3A,
        ProgramDataOk = 0x3B,
        IdentifyFlashOk = 0x38,
        ProgramDataChecksumError = 0x33,
        LastProgramData = 0x3D,
        FrameAck = 0x81,
        ProgramDataRetry = 0x32,
        ProgramDataAddressError = 0x35,
        ProgramDataVerifyError = 0x37,
        ProgramDataError = 0x3C,
        DeviceInfo = 0x2F,
        BootPassword = 0x30,
        Terminate = 0x80,
        IdentifyFlashError = 0x39
    }

    public interface IFirmwareCommand : IFirmwareMessage
    {
        CommandKind Kind { get; }
    }
}
