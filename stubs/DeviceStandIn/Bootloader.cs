/*
 * Part of the device stand-in (see Program.cs): the bootloader of a G5, RVT2 or SDI-12 device as
 * the upload protocol expects it. Packets from the device: command byte, payload length (LSB
 * first), payload. Replies from the updater: the same header and payload; the updater sets
 * checksums to not used for these devices, so neither side sends one.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace DeviceStandIn
{
    public class Bootloader
    {
        private const byte WakeUp = 0xFF;
        private const byte StartUpload = 0x3E;
        private const byte StartUploadSdi = 0x31;
        private const byte MoreProgramData = 0x3A;
        private const byte LastProgramData = 0x3D;
        private const byte ProgramDataOk = 0x3B;
        private const byte ProgramDataError = 0x3C;
        private const byte Terminate = 0x80;

        private readonly SerialPort _port;
        private readonly string _output;
        private readonly bool _sdi;
        private readonly string _deviceId;
        private readonly byte[] _bootVersion;
        private readonly int _maxFrame;
        private readonly string _fault;

        public Bootloader(SerialPort port, string output, bool sdi, string deviceId, string bootVersion, int maxFrame, string fault)
        {
            _port = port;
            _output = output;
            _sdi = sdi;
            _deviceId = fault == "wrong-id" ? "WRONG" : deviceId;
            string[] parts = (fault == "old-boot" ? "5.5" : bootVersion).Split('.');
            _bootVersion = new[] { byte.Parse(parts[0]), byte.Parse(parts[1]) };
            _maxFrame = maxFrame;
            _fault = fault;
        }

        public string Run()
        {
            while (_port.ReadByte() != WakeUp)
            {
            }

            var start = new MemoryStream();
            start.WriteByte(_bootVersion[0]);
            start.WriteByte(_bootVersion[1]);
            start.WriteByte((byte)(_maxFrame >> 8));
            start.WriteByte((byte)_maxFrame);
            start.WriteByte(0);
            byte[] id = Encoding.ASCII.GetBytes(_deviceId);
            start.Write(id, 0, id.Length);
            Send(_sdi ? StartUploadSdi : StartUpload, start.ToArray());

            byte[] reply;
            try
            {
                reply = Receive();
            }
            catch (TimeoutException)
            {
                return "no reply to the upload request";
            }
            string report = "start reply " + Kind(reply[0]) + (reply.Length >= 7 ? " address 0x" + Address(reply, 3).ToString("X8") : "");

            if (_fault == "error" || _fault == "terminate")
            {
                Send(_fault == "error" ? ProgramDataError : Terminate, new byte[0]);
                return report + "; sent " + _fault;
            }

            var image = new MemoryStream();
            int blocks = 0;
            while (true)
            {
                Send(MoreProgramData, new byte[0]);
                reply = Receive();
                int length = reply[1] + (reply[2] << 8);
                if (_sdi)
                {
                    image.Position = Address(reply, 3);
                    image.Write(reply, 7, length - 4);
                }
                else
                {
                    image.Write(reply, 3, length);
                }
                blocks++;
                if (reply[0] == LastProgramData)
                    break;
                if (reply[0] != MoreProgramData)
                    throw new InvalidDataException("unexpected reply " + Kind(reply[0]));
            }
            Send(ProgramDataOk, new byte[0]);
            File.WriteAllBytes(_output, image.ToArray());
            return report + "; received " + blocks + " blocks, " + image.Length + " bytes into " + _output;
        }

        private void Send(byte command, byte[] payload)
        {
            var packet = new byte[3 + payload.Length];
            packet[0] = command;
            packet[1] = (byte)payload.Length;
            packet[2] = (byte)(payload.Length >> 8);
            Array.Copy(payload, 0, packet, 3, payload.Length);
            _port.Write(packet, 0, packet.Length);
        }

        /// <summary>
        /// Reads one reply (header, payload).
        /// </summary>
        private byte[] Receive()
        {
            byte[] header = Read(3);
            int length = header[1] + (header[2] << 8);
            byte[] reply = new byte[3 + length];
            Array.Copy(header, reply, 3);
            Array.Copy(Read(length), 0, reply, 3, length);
            return reply;
        }

        private byte[] Read(int count)
        {
            var data = new byte[count];
            for (int got = 0; got < count; )
                got += _port.Read(data, got, count - got);
            return data;
        }

        private static uint Address(byte[] data, int offset)
        {
            return (uint)((data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3]);
        }

        private static string Kind(byte kind)
        {
            return "0x" + kind.ToString("X2");
        }
    }
}
