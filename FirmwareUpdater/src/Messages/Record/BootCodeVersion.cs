/*
 * Holds a boot code version and revision pair that is set only by the constructor. It formats the
 * pair as version.revision.
 */
using System;

namespace FirmwareUpdater.Messages.Record
{
    public class BootCodeVersion
    {
        private byte m_version;
        private byte m_revision;

        public BootCodeVersion(byte version, byte revision)
        {
            Version = version;
            Revision = revision;
        }

        public byte Version { get { return m_version; } private set { m_version = value; } }
        public byte Revision { get { return m_revision; } private set { m_revision = value; } }

        public override string ToString()
        {
            // The bytes print in decimal, so version 1 with revision 10 gives "1.10".
            return Version + "." + Revision;
        }
    }
}
