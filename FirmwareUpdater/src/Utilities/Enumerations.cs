/*
 * Collects the shared enums for device, model, firmware and port kinds, protocol and checksum
 * modes, and upload results and states. None sets explicit values, so each numbers its members
 * from zero in the order they are declared.
 */
namespace FirmwareUpdater.Utilities
{
    public enum ChecksumState
    {
        Enabled,
        Disabled,
        Unknown,
        NotUsed
    }

    public enum DeviceType
    {
        GOES,
        SDI,
        TX312,
        AirTalk,
        Ubicom,
        Undefined
    }

    public enum FirmwareType
    {
        Boot,
        App,
        Undefined,
    }

    public enum ModelType
    {
        AirTalk,
        SDIAM,
        SDIRADAR,
        G5,
        DigiBP,
        G6,
        Ubicom,
        Undefined
    }

    public enum PortType
    {
        TelemA,
        TelemB,
        SDIA,
        SDIB,
        SDIC,
        SDID,
        Undefined
    }

    public enum ProtocolType
    {
        Standard,
        Enhanced
    }

    public enum TelemPortType
    {
        RVT2,
        Undefined
    }

    /// <summary>
    /// None is 0 here and in UploadResultCode, so it is the value of any field of these types that
    /// was never assigned.
    /// </summary>
    public enum UploadResult
    {
        None,
        Passed,
        Failed,
        Cancelled,
        Terminated,
        Timeout,
        UnsupportedBootstrap
    }

    public enum UploadResultCode
    {
        None,
        IncompatibleType,
        IncompatibleBootstrapVersion
    }

    /// <summary>
    /// Idle comes first, so it is the default UploadState.
    /// </summary>
    public enum UploadState
    {
        Idle,
        WaitAutoReset,
        Programming,
        SetUserMode,
        Reset,
        Reprogramming,
        Terminate,
        NoBinaryHex
    }
}
