/*
 * Declares a disposable device that reports progress as ProgControlRecord values and raises an
 * event when a file upload completes. SetMessageHandlers attaches a DeviceProxy command handler.
 */
using System;
using FirmwareUpdater.Firmware;
using FirmwareUpdater.Proxy;
using FirmwareUpdater.Utilities;

namespace FirmwareUpdater.Device.Physical
{
    public delegate void RefreshProgressHandler(ProgControlRecord record);

    public delegate void FileUploadCompleteHandler();

    public interface ILoggerDevice : IDisposable
    {
         event RefreshProgressHandler OnRefreshProgress;
         event FileUploadCompleteHandler OnFileUploadComplete;

         void SetMessageHandlers(DeviceProxy.CommandHandler commandHandler);
    }
}
