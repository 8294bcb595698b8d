using System;
using System.IO;

namespace FirmwareUpdater.Utilities
{
    public static class MiscUtils
    {
        /// <summary>
        /// Constructs a 16-bit value from the two bytes which are passed as arguments
        /// </summary>
        /// <param name="lByte">Lower Byte</param>
        /// <param name="hByte">Upper Byte</param>
        /// <returns>[in]hByte:[in]lByte</returns>
        public static ushort GetWord(byte lByte, byte hByte)
        {
            return (ushort)(lByte + (hByte << 8));
        }

        /// <summary>
        /// Takes the an array of bytes and count as the input, converts
        /// the values into integer from bytes MSB first.
        /// </summary>
        /// <param name="b">Array of bytes</param>
        /// <param name="count">Count of bytes starting from index 0 that needs to be converted into integer</param>
        /// <returns>integer value</returns>
        public static uint ValueFromBytesInBigEndian(byte[] b, ushort count)
        {
            uint retVal = 0;
            ushort lowerBound = (ushort)b.GetLowerBound(0);
            ushort upperBound = (ushort)(lowerBound + count - 1);

            for (ushort i = lowerBound; i <= upperBound; i++)
            {
                retVal <<= 8;
                retVal += b[i];
            }

            return retVal;
        }

        /// <summary>
        /// Sometimes, it is better to have an estimate of time taken for the download to happen.
        /// This function attempts to compute the amount of time involved in the downloading process.
        /// This actually does not take-into-account the time for erasing the parts of memory area.
        /// </summary>
        /// <param name="baud">Transfer rate in bits per second (bps)</param>
        /// <param name="totalBitsInWord">Total bits that will be transferred, typically 8 bits or 10 bits</param>
        /// <param name="fileSizeB">File Size in bytes</param>
        /// <param name="blockSize">Size of the block that that will be transferred at a time.</param>
        /// <param name="blockTransferDelayMs">Delay of transfer of one block in milliseconds</param>
        /// <returns>Return TimeSpan Structure</returns>
        public static TimeSpan EstimateUploadTime(int baud, int totalBitsInWord,
                                                    uint fileSizeB, int blockSize, int blockTransferDelayMs)
        {
            TimeSpan retVal;

            #region Explanation

            /*
             *  Estimating time consumed for file download depends on some assumptions
             *  
             *  - Assumes no of bytes that correspond to the ASCII data need to be multiplied by 8.
             *  
             *  - Apart from the estimated time, there will be some additional delays in the actual
             *  transfer process. Hence the caller needs to estimate the delay required to be added
             *  to the estimated time.
             *  
             */

            #endregion

            //duration in milliseconds to transfer one bit onto the wire.
            double durationPerBit = (1.0 / (double)baud) * 1000.0;

            double max = 100.0;

            double bitTransferForSecond = (8 / durationPerBit) * max;

            //bits in the file divided by the transfer rate
            double noOfSecs = ((fileSizeB * 8)) / bitTransferForSecond;

            double blockTransferTimeSec = (double)blockTransferDelayMs / 1000.0;

            double noOfBlock = 0;

            // compute the no. of blocks involved 
            noOfBlock = Math.Ceiling((double)fileSizeB / blockSize);
            
            double totalTransferTime = ((noOfBlock * blockTransferTimeSec) + noOfSecs);

            retVal = new TimeSpan(0, 0, 0, (int)totalTransferTime);

            return retVal;
        }

        /// <summary>
        /// 
        /// Version string is usually extracted from the assembly that is being read from a binary(the actual 
        /// Firmware Image). 
        /// 
        /// Some formats cannot be given to the System.Version class directly. This function modifies
        /// the string so that Version class can digest it. It handles the following scenarios,
        /// 
        /// 1. If the format is V1.2 or v1.2, the leading letter is removed.
        /// 2. If the format has no period, e.g. 3, it is changed to 3.0
        /// 
        /// If the string still cannot be parsed, null is returned.
        /// 
        /// </summary>
        /// <param name="versionStr"></param>
        /// <returns></returns>
        public static Version GetVersion(string versionStr)
        {
            int index = 0;

            Version retVal;

            try
            {
                if (versionStr.ToUpper().StartsWith("V"))
                {
                    versionStr = versionStr.Substring(1, versionStr.Length - 1);
                }

                index = versionStr.IndexOfAny(new char[] { '.' });

                if (index == -1)
                {
                    versionStr += ".0";
                }

                retVal = new Version(versionStr);
            }
            catch (Exception)
            {
                retVal = null;
            }

            return retVal;
        }
    }//End of class MiscUtils
}//End of namespace FirmwareUpdater
