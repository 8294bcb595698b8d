using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using FirmwareUpdater.Hardware;
using FirmwareUpdater.Logging;

namespace FirmwareUpdater.Hardware
{
    public class SDIUART
    {
        #region UART Registers
        //Channel Register Set
        const byte RHR = 0x00;
        const byte THR = 0x00;
        const byte IER = 0x01;
        const byte FCR = 0x02;
        const byte IIR = 0x02;
        const byte LCR = 0x03;
        const byte MCR = 0x04;
        const byte LSR = 0x05;
        const byte MSR = 0x06;
        const byte SPR = 0x07;
        const byte TCR = 0x06;
        const byte TLR = 0x07;
        const byte TXLVL = 0x08;
        const byte RXLVL = 0x09;
        const byte IODIR = 0x0A;
        const byte IOSTATE = 0x0B;
        const byte IOINTENA = 0x0C;
        const byte IOCONTROL = 0x0E;
        const byte EFCR = 0x0F;

        //Channel Register Set Invoked When LCR[7] set to a 1
        const byte DLL = 0x00;
        const byte DLH = 0x01;
        const byte EFR = 0x02;
        const byte XON1 = 0x04;
        const byte XON2 = 0x05;
        const byte XOFF1 = 0x06;
        const byte XOFF2 = 0x07;

        //Baud Rate Source Clock - including clock divider
        const int SCX16_OSC_FREQ = (14745600 / 4);

        //Baud clock Prescaler
        const int RATE_PRESCALER_1 = 1;
        const int RATE_PRESCALER_4 = 4;

        //FIFO
        public const int SC16XFIFOSize = 64;

        //Line Status Register (LSR)
        const int LSR_TX_EMPTY_BIT = 6;

        //Line Control Register (LCR)
        const int LCR_DIVISOR_LATCH_BIT = 7;
        const int LCR_PARITY_FORCED_BIT = 5;
        const int LCR_PARITY_BIT = 4;
        const int LCR_PARITY_ENABLE_BIT = 3;
        const int LCR_STOPBITS_BIT = 2;
        const int LCR_DATABITS_HIGH_BIT = 1;
        const int LCR_DATABITS_LOW_BIT = 0;

        //Line Control Flags
        const bool LCR_PARITY_ENABLED = true;
        const bool LCR_PARITY_DISABLED = false;

        const bool LCR_PARITY_NOT_FORCED = false;

        const bool LCR_PARITY_EVEN = true;
        const bool LCR_PARITY_ODD = false;

        const bool LCR_STOPBITS_ONE = false;
        const bool LCR_STOPBITS_ONEANDHALF_TWO = true;

        //Moden Control Register (MCR)
        const int MCR_CLK_DIVISOR_BIT = 7;

        #endregion

        static readonly UpdaterLog s_updaterLog = UpdaterLog.GetLogger("FirmwareDiagUpdater");

        private byte uARTAddress;
        public SDIUART(byte UARTAddress)
        {
            try
            {
                uARTAddress = UARTAddress;

                Reset();

                Thread.Sleep(100);

                byte[] bytes = new byte[1];

                bytes[0] = 0xF0;
                RegSet(IODIR, 0, bytes); //GPIO 4-7 configured as outputs
                bytes[0] = 0x00;
                RegSet(IOINTENA, 0, bytes); //Clear any GPIO interrupt mask

                for (byte ch = 0; ch < 2; ch++) //Set FIFO & UART Settings
                {
                    //1200, Even Parity, 7-E-1
                    bytes[0] = 0xBF;
                    RegSet(LCR, ch, bytes); //Enable access to the 'DLL', 'DLH' & 'EFR' 

                    bytes[0] = 0x10;
                    RegSet(EFR, ch, bytes); //Enable 'SCX' functions

                    bytes[0] = 0x80;
                    RegSet(LCR, ch, bytes); //Enable acces to the 'DLL' & 'DLH' 

                    bytes[0] = 0x00;
                    RegSet(DLH, ch, bytes); //High-Byte Baudrate = 0x00

                    bytes[0] = 0xC0;
                    RegSet(DLL, ch, bytes); //Low-Byte Baudrate = 192d

                    bytes[0] = 0x1A;
                    RegSet(LCR, ch, bytes); //7-E-1

                    bytes[0] = 0x10;
                    RegSet(IER, ch, bytes); //Enable sleep

                    bytes[0] = 0x07;
                    RegSet(FCR, ch, bytes); //Enable & clear Tx, Rx FIFO's
                }
            }
            catch (Exception e)
            {
                s_updaterLog.AddError("SDIUART: " + e.Message);
            }
        }

        //Get the channel & register sub-address
        private byte SubAddress(byte Reg, byte Ch)
        {
            return (byte)((Reg << 3) | (Ch << 1));
        }

        //Write a register
        private void RegSet(byte Reg, byte Ch, byte[] RegValue, int Length)
        {
            try
            {
                I2C.Write(uARTAddress, SubAddress(Reg, Ch), 1, RegValue, Length);
            }
            catch (Exception e)
            {
                s_updaterLog.AddError("SDIUART.RegSet: " + e.Message);
            }
        }

        //Write a register
        private void RegSet(byte Reg, byte Ch, byte[] RegValue)
        {
            try
            {
                RegSet(Reg, Ch, RegValue, 1);
            }
            catch (Exception e)
            {
                s_updaterLog.AddError("SDIUART.RegSet: " + e.Message);
            }
        }

        //Read a register
        public byte RegGet(byte Reg, byte Ch)
        {
            byte[] regData = new byte[1];

            try
            {
                I2C.Read(uARTAddress, SubAddress(Reg, Ch), 1, regData, 1);
                return (regData[0]);
            }
            catch (Exception e)
            {
                s_updaterLog.AddError("SDIUART.RegGet: " + e.Message);
            }

            return (0);
        }

        //Get a register bit value
        private bool RegBitGet(byte Reg, byte Ch, int BitNum)
        {
            byte[] regData = new byte[1];
            try
            {
                I2C.Read(uARTAddress, SubAddress(Reg, Ch), 1, regData, 1);
                return (((regData[0] & (0x01 << BitNum)) != 0) ? true : false);
            }
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception e)
            {
                s_updaterLog.AddError("SDIUART.RegBitGet: " + e.Message);
            }

            return (false);
        }

        //Set a register bit value
        private void RegBitSet(byte Reg, byte Ch, int BitNum, bool BitValue)
        {
            byte[] regData = new byte[1];

            try
            {
                I2C.Read(uARTAddress, SubAddress(Reg, Ch), 1, regData, 1);

                if (BitValue == true)
                    regData[0] = (byte)(regData[0] | (0x01 << BitNum));
                else
                    regData[0] = (byte)(regData[0] & ~(0x01 << BitNum));

                I2C.Write(uARTAddress, SubAddress(Reg, Ch), 1, regData, 1);
            }
            catch (Exception e)
            {
                s_updaterLog.AddError("SDIUART.RegBitSet: " + e.Message);
            }
        }

        //Reset the UART
        public void Reset()
        {
            RegBitSet(IOCONTROL, 0, 3, true);
        }

        //Enable device sleep
        public void EnableSleep(byte Ch) //A <0>, B <1> & A+B <2>
        {
            RegBitSet(IER, Ch, 4, true);
        }

        //Disable device sleep
        public void DisableSleep(byte Ch)
        {
            RegBitSet(IER, Ch, 4, false);
        }

        //Start a space on the line for a break
        public void StartBreak(byte Ch)
        {
            RegBitSet(LCR, Ch, 6, true);
        }

        //Stop the space on the line
        public void StopBreak(byte Ch)
        {
            RegBitSet(LCR, Ch, 6, false);
        }

        //Clear the FIFO's (workaround)
        public void ClearFIFOs(byte Ch)
        {
            byte[] regData = new byte[1];

            regData[0] = 0x07; //Reset Tx/Rx FIFO

            RegSet(FCR, Ch, regData);
        }

        //Is there someting available in the receiver?
        public bool DataInReceiver(byte Ch)
        {
            return (RegBitGet(LSR, Ch, 0));
        }

        //Load transmit FIFO
        public void LoadTxFIFO(byte Ch, byte[] CmndBuf, int Length)
        {
            RegSet(THR, Ch, CmndBuf, Length);
        }

        //Are we finished transmission, TEMT bit?
        public bool TxFinished(byte Ch)
        {
            return (RegBitGet(LSR, Ch, LSR_TX_EMPTY_BIT));
        }

        //Are we finished transmission & ready to disable the transmit line?
        public bool TxFinishedAndDisabled(byte Ch, int BitNum)
        {
            bool flag = TxFinished(Ch);

            if (flag == true)
            {
                SetGPIO(Ch, BitNum);
                return (true);
            }

            return (false);
        }

        //Had any errors occured?
        public bool RxErrors(byte Ch)
        {
            return ((RegGet(LSR, Ch) & 0x0E) != 0);
        }

        //Read from the receive FIFO
        public byte ReadRxFIFO(byte Ch)
        {
            return (RegGet(RHR, Ch));
        }

        /// <summary>
        /// How many bytes are available to be read from channel?
        /// </summary>
        /// <param name="channel">Channel</param>
        /// <returns>Length</returns>
        public int RxBytesAvailable(byte channel)
        {
            //RBR: The 7-bit field [6:0] holds the current receive FIFO level count. The count is from zero (6’d0) to
            //64 (6’d64). Even though the value 6’d64 was shown, it implies that the FIFO is completely full, and
            //overflow is occurring at the receiver.
            int count = RegGet(RXLVL, channel) & 0x7F;

            if (count > SC16XFIFOSize)
                count = SC16XFIFOSize;

            return count;
        }

        //Set a GPIO
        public void SetGPIO(byte Ch, int BitNum)
        {
            RegBitSet(IOSTATE, Ch, BitNum, true);
        }

        //Clear a GPIO
        public void ClearGPIO(byte Ch, int BitNum)
        {
            RegBitSet(IOSTATE, Ch, BitNum, false);
        }

        //Get a GPIO
        public bool GetGPIO(byte Ch, int BitNum)
        {
            return (RegBitGet(IOSTATE, Ch, BitNum));
        }

        //Send an SDI-12 command
        public bool SendSDICommand(byte Ch, string cmd, bool sendBreak)
        {
            return (SCX.SendSDICommand(uARTAddress, Ch, cmd, sendBreak));
        }

        //Send a buffer of data
        public bool SendBuffer(byte channel, byte[] buffer, int offset, int count)
        {
            return (SCX.SendBuffer(uARTAddress, channel, buffer, offset, count));
        }

        //Set the UART serial settings
        public void SetSerialSettings(byte channel, int baudRate, Parity parity, StopBits stopBits, int dataBits)
        {
            //These are just a subset due to limitation of the UART
            if (dataBits < 5 || dataBits > 8)
                throw new ArgumentException("Word length can only be 5,6,7,8", "dataBits");

            if (stopBits == StopBits.OnePointFive && dataBits != 5)
                throw new ArgumentException("Word length can only be 5 for stop bit length 1.5", "dataBits");

            if (stopBits == StopBits.Two)
            {
                if (dataBits < 6 || dataBits > 8)
                    throw new ArgumentException("Word length can only be 6,7,8 for stop bit length 2", "dataBits");
            }

            if (parity != Parity.Even && parity != Parity.Odd && parity != Parity.None)
                throw new ArgumentException("Parity can only be even,odd or none", "parity");

            byte[] bytes = new byte[1];

            //Set serial settings
            SetBaudRate(channel, baudRate);
            SetParity(channel, parity);
            SetStopBits(channel, stopBits);
            SetDataBits(channel, dataBits);

            //Clear FIFO & Enable Rx and Tx FIFO's
            bytes[0] = 0x07;
            RegSet(FCR, channel, new byte[] { 0x07 });
       }

        //Get the UART serial settings
        public void GetSerialSettings(byte channel, ref int baudRate, ref Parity parity, ref StopBits stopBits, ref int dataBits)
        {
            baudRate = GetBaudRate(channel);
            parity = GetParity(channel);
            dataBits = GetDataBits(channel);
            stopBits = GetStopBits(channel, dataBits);
        }

        //Set the baud rate divider
        void SetBaudRate(byte channel, int baudRate)
        {
            bool divFlag = IsDivisorLatchEnabled(channel);

            try
            {
                int prescaler = GetPrescaler(channel);
                int divisor = (ushort)(SCX16_OSC_FREQ / (prescaler * baudRate * 16));

                if (divFlag == false)
                    EnableDivisorLatch(channel, true);

                //Write out the low and high word of divisor
                RegSet(DLL, channel, new[] { ((byte)(divisor & 0xff)) });
                RegSet(DLH, channel, new[] { ((byte)((divisor >> 8) & 0xff)) });
            }
            finally
            {
                if (divFlag == false)
                    EnableDivisorLatch(channel, false);
            }
        }

        //Get the baud rate
        int GetBaudRate(byte channel)
        {
            bool divFlag = IsDivisorLatchEnabled(channel);

            try
            {
                if (divFlag == false)
                    EnableDivisorLatch(channel, true);

                int prescaler = GetPrescaler(channel);
                byte dll = RegGet(DLL, channel);
                byte dlh = RegGet(DLH, channel);
                ushort divisor = (ushort)(dll + (dlh << 8));

                int baudRate = SCX16_OSC_FREQ / prescaler / divisor / 16;

                return (baudRate);
            }
            finally
            {
                if (divFlag == false)
                    EnableDivisorLatch(channel, false);
            }
        }

        //Set the parity of the UART
        void SetParity(byte channel, Parity parity)
        {
            if (parity == Parity.None)
            {
                RegBitSet(LCR, channel, LCR_PARITY_ENABLE_BIT, LCR_PARITY_DISABLED);
            }
            else
            {
                RegBitSet(LCR, channel, LCR_PARITY_ENABLE_BIT, LCR_PARITY_ENABLED);
                RegBitSet(LCR, channel, LCR_PARITY_FORCED_BIT, LCR_PARITY_NOT_FORCED);

                //Odd or Even.
                RegBitSet(LCR, channel, LCR_PARITY_BIT, parity == Parity.Even ? LCR_PARITY_EVEN : LCR_PARITY_ODD);
            }
        }

        //Get the parity of the UART
        Parity GetParity(byte channel)
        {
            Parity parity;

            if (RegBitGet(LCR, channel, LCR_PARITY_ENABLE_BIT) == false)
            {
                parity = Parity.None;
            }
            else
            {
                parity = RegBitGet(LCR, channel, LCR_PARITY_BIT) ==
                          LCR_PARITY_EVEN ? Parity.Even : Parity.Odd;
            }

            return parity;
        }

        //Set the stop bits of the UART
        void SetStopBits(byte channel, StopBits stopBits)
        {
            RegBitSet(LCR, channel, LCR_STOPBITS_BIT,
                      stopBits == StopBits.One ? LCR_STOPBITS_ONE
                          : LCR_STOPBITS_ONEANDHALF_TWO);
        }

        //Get the stop bits of the UART
        StopBits GetStopBits(byte channel, int dataBits)
        {
            StopBits stopBits;

            if (RegBitGet(LCR, channel, LCR_STOPBITS_BIT) == LCR_STOPBITS_ONE)
                stopBits = StopBits.One;
            else
                stopBits = dataBits == 5 ? StopBits.OnePointFive : StopBits.Two;

            return stopBits;
        }

        //Set the UART data bits
        void SetDataBits(byte channel, int dataBits)
        {
            if (dataBits == 5 || dataBits == 6)
            {
                RegBitSet(LCR, channel, LCR_DATABITS_HIGH_BIT, false);
                RegBitSet(LCR, channel, LCR_DATABITS_LOW_BIT, dataBits != 5);
            }
            else
            {
                RegBitSet(LCR, channel, LCR_DATABITS_HIGH_BIT, true);
                RegBitSet(LCR, channel, LCR_DATABITS_LOW_BIT, dataBits != 7);
            }
        }

        //Get the UART data bits
        int GetDataBits(byte channel)
        {
            bool hFlag = this.RegBitGet(LCR, channel, LCR_DATABITS_HIGH_BIT);
            bool lFlag = this.RegBitGet(LCR, channel, LCR_DATABITS_LOW_BIT);
            int count = hFlag == false ? (lFlag == false ? 5 : 6) : (lFlag == false ? 7 : 8);
            return count;
        }

        //Enable the divisor latch
        void EnableDivisorLatch(byte channel, bool enable)
        {
            RegBitSet(LCR, channel, LCR_DIVISOR_LATCH_BIT, enable);
        }

        //Is the divisor latch enabled?
        public bool IsDivisorLatchEnabled(byte channel)
        {
            return RegBitGet(LCR, channel, LCR_DIVISOR_LATCH_BIT);
        }

        //Get the clock prescaler
        int GetPrescaler(byte channel)
        {
            bool prescaleBit = RegBitGet(MCR, channel, MCR_CLK_DIVISOR_BIT);
            return prescaleBit ? RATE_PRESCALER_4 : RATE_PRESCALER_1;
        }

        //Clear the Tx telemetry FIFO
        public void ClearTxFIFO(byte channel)
        {
            RegSet(FCR, channel, new byte[] { 0x05 });
        }

        //Clear the Rx telemetry FIFO
        public void ClearRxFIFO(byte channel)
        {
            RegSet(FCR, channel, new byte[] { 0x03 });
        }
    }
}
