using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;


namespace BelviLia
{
    /// <summary>
    /// A store of items, local or on a device, that rules are evaluated against and that reads and
    /// writes items by name.
    /// </summary>
    public interface MIRINIAItemSource
    {
        /// <summary>
        /// Request the item definitions for this source
        /// </summary>
        MIRINIAItemDef ItemDef
        {
            get;
        }

        /// <summary>
        /// Where are we reading/writing?
        /// </summary>
        bool Local
        {
            get;
        }

        /// <summary>
        /// Has this changes since it was save/uploaded
        /// </summary>
        bool Dirty
        {
            get;
            set;
        }

        #region setput methods
        /// <summary>
        /// Write an item to the source
        /// </summary>
        /// <param name="item">item to write</param>
        void PutItem(MIRINIAItem item);
        /// <summary>
        /// Write a list if items to the source
        /// </summary>
        /// <param name="items">Items to write</param>
        /// <param name="callback">Callback for progress notification.  May be null</param>
        void PutItems(IEnumerable<MIRINIAItem> items, ProgressReportCallback callback);
        /// <summary>
        /// Read an item from this source
        /// </summary>
        /// <param name="name">Item to read</param>
        /// <returns>Item read</returns>
        MIRINIAItem GetItem(string name);
        /// <summary>
        /// Read several items from this source
        /// </summary>
        /// <param name="names">List of items to read</param>
        /// <param name="callback">Callback for progress notification.  May be null</param>
        /// <returns>A list of items read from the source</returns>
        IEnumerable<MIRINIAItem> GetItems(IEnumerable<string> names, ProgressReportCallback callback);
        #endregion

        /// <summary>
        /// Get the names of all items available from this source
        /// </summary>
        IEnumerable<string> GetItemNames();
    }

    /// <summary>
    /// Common port operations over a COM port (VcpCsWrapper) and the USB driver (UsbCsWrapper).
    /// Reads return a whole line including the terminating byte 10.
    /// </summary>
    public interface MIRINIASerial
    {
        void OpenPort();
        void ClosePort();
        UInt32 WriteToPort(byte[] yOut);
        byte[] ReadFromPort();
        byte[] ReadAllFromPort();
    }

    /// <summary>
    /// VcpCSWrapper is a simple C# VCP wrapper
    /// </summary>
    public class VcpCsWrapper : MIRINIASerial
    {
        System.IO.Ports.SerialPort m_serialPort;
        private string PortName;

        public VcpCsWrapper(string Port)
        {
            PortName = Port;
        }

        /// <summary>
        /// Open the com port
        /// </summary>
        public void OpenPort()
        {
            // A new SerialPort is created on each open; calling OpenPort twice without ClosePort
            // leaves the earlier instance open.
            m_serialPort = new SerialPort(PortName);
            m_serialPort.BaudRate = 38400;
            m_serialPort.Parity = Parity.None;
            // 7 data bits, unlike the 8 used by UsbCsWrapper; both sides must agree with the
            // device's framing.
            m_serialPort.DataBits = 7;
            m_serialPort.StopBits = StopBits.One;
            m_serialPort.Handshake = Handshake.RequestToSend;
            // Reads wait up to 30 s for each byte, then ReadByte throws TimeoutException.
            m_serialPort.ReadTimeout = 30000;
            m_serialPort.WriteTimeout = 500;
            m_serialPort.Open();
        }

        /// <summary>
        /// Close the com port
        /// </summary>
        public void ClosePort()
        {
            m_serialPort.Close();
        }

        /// <summary>
        /// Write bytes to the com port.
        /// </summary>
        /// <param name="yOut">Array of bytes to write</param>
        /// <returns>Number of bytes written</returns>
        public UInt32 WriteToPort(byte[] yOut)
        {
            UInt32 BytesWritten = 0;
            // SerialPort.Write blocks until everything is sent or the 500 ms write timeout throws,
            // so the full length is reported as written.
            m_serialPort.Write(yOut, 0, yOut.Length);
            BytesWritten = (UInt32)yOut.Length;
            return BytesWritten;
        }

        /// <summary>
        /// Read bytes from the com port.
        /// </summary>
        /// <returns>Array of bytes read</returns>
        public byte[] ReadFromPort()
        {
            List<byte> l = new List<byte>();
            byte b = 0;
            // Reads one byte at a time until a line feed (10); the line feed is kept at the end of
            // the result.
            while (b != 10)
            {
                // ReadByte returns -1 at end of stream, which this cast turns into 255 and stores
                // as data.
                b = (byte)m_serialPort.ReadByte();
                l.Add(b);
            }
            return l.ToArray();
        }

        /// <summary>
        /// Read more bytes from the com port.
        /// </summary>
        /// <returns>Array of bytes read</returns>
        public byte[] ReadAllFromPort()
        {
            List<byte> l = new List<byte>();
            byte b = 0;
            while (b != 10)
            {
                b = (byte)m_serialPort.ReadByte();
                l.Add(b);
            }
            return l.ToArray();
        }
    }
    
    /// <summary>
    /// USBCsWrapper is a simple C# D2XX wrapper
    /// </summary>
    public class UsbCsWrapper : MIRINIASerial
    {
        /// <summary>
        /// Filled by FT_OpenEx in OpenPort; every other call relies on it.
        /// </summary>
        UInt32 ftHandle;     // store our device handle here
        string SerialNumber;

        // wrapper DLL imports
        [System.Runtime.InteropServices.DllImport("FTD2XX.dll")]
        private static extern UInt32 FT_Open(Int16 uiPort, out UInt32 ftHandle);
        [System.Runtime.InteropServices.DllImport("FTD2XX.dll")]
        private static extern UInt32 FT_OpenEx([MarshalAs(UnmanagedType.LPStr)] string pvArg1, UInt32 dwFlags, out UInt32 ftHandle);
        [System.Runtime.InteropServices.DllImport("FTD2XX.dll")]
        private static extern UInt32 FT_Close(UInt32 ftHandle);
        [System.Runtime.InteropServices.DllImport("FTD2XX.dll")]
        private static extern UInt32 FT_Read(UInt32 ftHandle, out byte lpBuffer, UInt32 dwBytesToRead, out UInt32 lpdwBytesReturned);
        [System.Runtime.InteropServices.DllImport("FTD2XX.dll")]
        private static extern UInt32 FT_Read(UInt32 ftHandle, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2), In, Out] byte[] lpBuffer, UInt32 dwBytesToRead, ref UInt32 lpdwBytesReturned);
        [System.Runtime.InteropServices.DllImport("FTD2XX.dll")]
        private static extern UInt32 FT_Write(UInt32 ftHandle, Byte[] lpBuffer, UInt32 dwBytesToRead, out UInt32 lpdwBytesWritten);
        [System.Runtime.InteropServices.DllImport("FTD2XX.dll")]
        private static extern UInt32 FT_SetBaudRate(UInt32 ftHandle, UInt32 dwBaudRate);
        [System.Runtime.InteropServices.DllImport("FTD2XX.dll")]
        private static extern UInt32 FT_SetDataCharacteristics(UInt32 ftHandle, byte uWordLength, byte uStopBits, byte uParity);
        [System.Runtime.InteropServices.DllImport("FTD2XX.dll")]
        private static extern UInt32 FT_SetFlowControl(UInt32 ftHandle, UInt16 usFlowControl, byte uXon, byte uXoff);
        [System.Runtime.InteropServices.DllImport("FTD2XX.dll")]
        private static extern UInt32 FT_Purge(UInt32 ftHandle, UInt32 dwMask);
        [System.Runtime.InteropServices.DllImport("FTD2XX.dll")]
        private static extern UInt32 FT_SetTimeouts(UInt32 ftHandle, UInt32 dwReadTimeout, UInt32 dwWriteTimeout);
        [System.Runtime.InteropServices.DllImport("FTD2XX.dll")]
        private static extern UInt32 FT_GetQueueStatus(UInt32 ftHandle, ref UInt32 lpdwAmountInRxQueue);
        [System.Runtime.InteropServices.DllImport("FTD2XX.dll")]
        private static extern UInt32 FT_GetStatus(UInt32 ftHandle, ref UInt32 lpdwAmountInRxQueue, ref UInt32 lpdwAmountInTxQueue, ref UInt32 lpdwEventStatus);
        [System.Runtime.InteropServices.DllImport("FTD2XX.dll")]
        private unsafe static extern UInt32 FT_SetEventNotification(UInt32 ftHandle, UInt32 dwEventMask, void* pvArg);
        [System.Runtime.InteropServices.DllImport("FTD2XX.dll")]
        private static extern UInt32 FT_ResetDevice(UInt32 ftHandle);
        [System.Runtime.InteropServices.DllImport("FTD2XX.dll")]
        public static extern UInt32 FT_CreateDeviceInfoList(out UInt32 lpdwNumDevs);
        [System.Runtime.InteropServices.DllImport("FTD2XX.dll")]
        private static extern UInt32 FT_GetDeviceInfoDetail(UInt32 dwIndex, out UInt32 lpdwFlags, out UInt32 lpdwType, out UInt32 lpdwID, out UInt32 lpdwLocId, [MarshalAs(UnmanagedType.LPStr)] StringBuilder pcSerialNumber, [MarshalAs(UnmanagedType.LPStr)] StringBuilder pcDescription, out UInt32 ftHandle);

        // 'Enumeration' of FT_RESULT in DALSANEX is really a set of constants
        protected static UInt32 FT_OK = 0;
        protected static UInt32 FT_INVALID_HANDLE = 1;
        protected static UInt32 FT_DEVICE_NOT_FOUND = 2;
        protected static UInt32 FT_DEVICE_NOT_OPENED = 3;
        protected static UInt32 FT_IO_ERROR = 4;
        protected static UInt32 FT_INSUFFICIENT_RESOURCES = 5;
        protected static UInt32 FT_INVALID_PARAMETER = 6;
        protected static UInt32 FT_INVALID_BAUD_RATE = 7;
        protected static UInt32 FT_DEVICE_NOT_OPENED_FOR_ERASE = 8;
        protected static UInt32 FT_DEVICE_NOT_OPENED_FOR_WRITE = 9;
        protected static UInt32 FT_FAILED_TO_WRITE_DEVICE = 10;
        protected static UInt32 FT_EEPROM_READ_FAILED = 11;
        protected static UInt32 FT_EEPROM_WRITE_FAILED = 12;
        protected static UInt32 FT_EEPROM_ERASE_FAILED = 13;
        protected static UInt32 FT_EEPROM_NOT_PRESENT = 14;
        protected static UInt32 FT_EEPROM_NOT_PROGRAMMED = 15;
        protected static UInt32 FT_INVALID_ARGS = 16;
        protected static UInt32 FT_NOT_SUPPORTED = 17;
        protected static UInt32 FT_OTHER_ERROR = 18;
        protected static byte FT_PARITY_NONE = 0;
        protected static byte FT_PARITY_ODD = 1;
        protected static byte FT_PARITY_EVEN = 2;
        protected static byte FT_PARITY_MARK = 3;
        protected static byte FT_PARITY_SPACE = 4;
        protected static UInt32 FT_FLOW_NONE = 0x0000;
        protected static UInt32 FT_FLOW_RTS_CTS = 0x0100;
        protected static UInt32 FT_FLOW_DTR_DSR = 0x0200;
        protected static UInt32 FT_FLOW_XON_XOFF = 0x0400;
        protected static UInt32 FT_PURGE_RX = 1;
        protected static UInt32 FT_PURGE_TX = 2;
        protected static UInt32 FT_LIST_NUMBER_ONLY = 0x80000000;
        protected static UInt32 FT_LIST_BY_INDEX = 0x40000000;
        protected static UInt32 FT_LIST_ALL = 0x20000000;
        protected static UInt32 FT_OPEN_BY_SERIAL_NUMBER = 1;
        protected static UInt32 FT_OPEN_BY_DESCRIPTION = 2;

        // composite class to store FT info by index
        class FtDeviceListInfoNode
        {
            public UInt32 Flags = 0;
            public UInt32 Type = 0;
            public UInt32 ID = 0;
            public UInt32 LocId = 0;
            public StringBuilder SerialNumber = new StringBuilder(16);
            public StringBuilder Description = new StringBuilder(64);
            public UInt32 ftHandle = 0;
        }
        public UsbCsWrapper(string serial)
        {
            SerialNumber = serial;
        }

        /// <summary>
        /// Compared with the ID reported by FT_GetDeviceInfoDetail; only devices with this exact ID
        /// are listed as controllers.
        /// </summary>
        protected static uint MIRINIA_ID = 0x0403B111;

        /// <summary>
        /// Get a list of all FTD2XX devices
        /// </summary>
        /// <returns>A list of FtDeviceListInfoNodes</returns>
        static private FtDeviceListInfoNode[] GetDeviceInfoList()
        {
            UInt32 ftdNumDevs = 0;
            UInt32 ftStatus = 0;
            List<FtDeviceListInfoNode> ftDevList = new List<FtDeviceListInfoNode>();

            // When the device count can't be read, an empty list is returned instead of an
            // exception, so callers see "no devices".
            ftStatus = FT_CreateDeviceInfoList(out ftdNumDevs);
            if (ftStatus == FT_OK)
            {
                for (UInt32 i = 0; i < ftdNumDevs; i++)
                {
                    FtDeviceListInfoNode deviceInfoNode = new FtDeviceListInfoNode();
                    ftStatus = FT_GetDeviceInfoDetail(i, out deviceInfoNode.Flags,
                                                   out deviceInfoNode.Type,
                                                   out deviceInfoNode.ID,
                                                   out deviceInfoNode.LocId,
                                                   deviceInfoNode.SerialNumber,
                                                   deviceInfoNode.Description,
                                                   out deviceInfoNode.ftHandle);
                    // Devices whose details can't be read are skipped silently.
                    if (ftStatus == FT_OK)
                    {
                        ftDevList.Add(deviceInfoNode);
                        
                    }
                }
            }
            return ftDevList.ToArray();
        }

        /// <summary>
        /// Tests if there are any DalsaNex devices attached to the FTDI USB - not on then CDC USB!
        /// </summary>
        /// <returns>True if there is at least one logical DalsaNex attached to FTDI USB</returns>
        public static bool IsUsbDeviceAttached()
        {
            return (ListAttachedFSCsByUSBSN().Length > 0);
        }

        /// <summary>
        /// Get a list of all devices attached to the FTDI USB bus.  Not the CDC USB bus!
        /// </summary>
        /// <returns>An array of device serial numbers</returns>
        public static string[] ListAttachedFSCsByUSBSN()
        {
            FtDeviceListInfoNode[] deviceList = GetDeviceInfoList();
            List<string> hitList = new List<string>();
            foreach (FtDeviceListInfoNode device in deviceList)
            {
                if (device.ID == MIRINIA_ID)
                {
                    hitList.Add(device.SerialNumber.ToString());
                }
            }
            return hitList.ToArray();
        }

        /// <summary>
        /// Open the USB serial device.
        /// </summary>
        public void OpenPort()
        {
            // Opening fails if another handle already holds the device, which the error message
            // below tells the user.
            UInt32 ftStatus = FT_OpenEx(SerialNumber, FT_OPEN_BY_SERIAL_NUMBER, out ftHandle);
            if (ftStatus == FT_OK)
            {
                // Each FT_Read waits at most 10 s; after that it returns with zero bytes, which
                // ReadFromPort turns into a TimeoutException.
                FT_SetTimeouts(ftHandle, 10000, 10000);
                FT_SetBaudRate(ftHandle, 38400);
                // Unlike the COM port wrapper, the status codes of these setup calls are not
                // checked.
                FT_SetDataCharacteristics(ftHandle, 8, 1, FT_PARITY_NONE);
                FT_SetFlowControl(ftHandle, (UInt16)FT_FLOW_RTS_CTS, 0, 0);
            }
            else
            {
                throw new System.IO.IOException("Could not open USB device with serial number " + this.SerialNumber +
                    ".  This device may be connected to another communication function (WatchWindow, View Live Block I/O, View Hard I/O), or another instance of DalsaNex.");
            }
        }

        /// <summary>
        /// Close the usb port
        /// </summary>
        public void ClosePort()
        {
            UInt32 ftStatus = FT_Close(ftHandle);
            if (ftStatus != FT_OK)
            {
                throw new System.IO.IOException("Could not close USB device with serial number " + this.SerialNumber);
            }
        }

        /// <summary>
        /// Write bytes to the usb port.
        /// </summary>
        /// <param name="yOut">Array of bytes to write</param>
        /// <returns>Number of bytes written</returns>
        public UInt32 WriteToPort(byte[] yOut)
        {
            UInt32 BytesWritten = 0;
            UInt32 ftw = FT_Write(ftHandle, yOut, (UInt32)yOut.Length, out BytesWritten);
            if (ftw != FT_OK)
            {
                throw new System.IO.IOException("Could not write to MIRINIA device");
            }
            return BytesWritten;
        }

        /// <summary>
        /// Read bytes from the usb port.
        /// </summary>
        /// <returns>Array of bytes read</returns>
        public byte[] ReadFromPort()
        {
            List<byte> l = new List<byte>();
            byte b = 0;
            UInt32 ftr, BytesRead = 0;
            while (b != 10)
            {
                // Reads one byte per driver call until the line feed (10), which is kept in the
                // result.
                ftr = FT_Read(ftHandle, out b, 1, out BytesRead);
                if (BytesRead > 0)
                {
                    l.Add(b);
                }
                else
                {
                    throw new TimeoutException("Timeout reading from MIRINIA device");
                }
            }
            return l.ToArray();
        }
        /// <summary>
        /// Read more bytes from the usb port.
        /// </summary>
        /// <returns>Array of bytes read</returns>
        public byte[] ReadAllFromPort()
        {
            List<byte> l = new List<byte>();
            UInt32 BytesAvailableToRead = 1;
            UInt32 AmountInTx = 1;
            UInt32 EventStatus = 1;
            // Reads everything already queued in the driver in one go; bytes still in transit are
            // not waited for.
            FT_GetStatus(ftHandle, ref BytesAvailableToRead, ref AmountInTx, ref EventStatus);

            UInt32 BytesRead = 0;
            // When the queue is empty the buffer has zero length and the loop below throws
            // TimeoutException immediately.
            byte[] resp = new byte[BytesAvailableToRead];
            // It is a design choice that we read all available bytes first before examining them.  In
            // hindsight, it would have been better to simply receive bytes as they become available.
            FT_Read(ftHandle, resp, BytesAvailableToRead, ref BytesRead);
            int i = 0;

            // Copies bytes up to and including the first line feed; anything after it in resp is
            // discarded.
            while (i == 0 || resp[i - 1] != 10)
            {
                if (BytesRead > 0)
                {
                    l.Add(resp[i]);
                    i++;
                    BytesRead--;
                }
                else
                {
                    throw new TimeoutException("Timeout reading from MIRINIA device");
                }
            }
            return l.ToArray();
        }

    }
}
