// Stand-in for FTDI's D2XX driver wrapper (FTD2XX_NET), which cannot be had here. It holds only
// what EEPROMChecker calls. The attached adapters are files: the folder named by FTD2XX_DEVICES
// holds one file per adapter, named by its serial number, whose text is the EEPROM's fields as
// Name=Value lines. While an adapter's file is held open for reading only, its EEPROM cannot be
// written.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace FTD2XX_NET
{
    public class FTDI
    {
        /// <summary>
        /// Only four statuses exist here, numbered 0 to 3 by default. The real enum has many more,
        /// and FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED and FT_EEPROM_WRITE_FAILED carry other
        /// numbers there.
        /// </summary>
        public enum FT_STATUS
        {
            FT_OK,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_EEPROM_WRITE_FAILED
        }

        public class FT_DEVICE_INFO_NODE
        {
            public string SerialNumber;
        }

        /// <summary>
        /// The real structure also carries string and ID fields such as Manufacturer, Description
        /// and VendorID. Only these twelve fields are read and written here.
        /// </summary>
        public class FT_XSERIES_EEPROM_STRUCTURE
        {
            public bool SelfPowered;
            public ushort MaxPower;
            public bool RemoteWakeup;
            public bool PullDownEnable;
            public bool SerNumEnable;
            public byte BCDEnable;
            public byte BCDForceCbusPWREN;
            public byte BCDDisableSleep;
            public byte Cbus0;
            public byte Cbus1;
            public byte Cbus2;
            public byte Cbus3;
        }

        private string m_device;

        private static string[] devices()
        {
            string folder = Environment.GetEnvironmentVariable("FTD2XX_DEVICES");
            if (String.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return new string[0];
            }
            string[] files = Directory.GetFiles(folder);
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        public FT_STATUS GetNumberOfDevices(ref uint count)
        {
            count = (uint)devices().Length;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] list)
        {
            string[] files = devices();
            for (int i = 0; i < list.Length && i < files.Length; i++)
            {
                list[i] = new FT_DEVICE_INFO_NODE();
                list[i].SerialNumber = Path.GetFileName(files[i]);
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serialNumber)
        {
            m_device = devices().FirstOrDefault(f => Path.GetFileName(f) == serialNumber);
            return m_device == null ? FT_STATUS.FT_DEVICE_NOT_FOUND : FT_STATUS.FT_OK;
        }

        public FT_STATUS ReadXSeriesEEPROM(FT_XSERIES_EEPROM_STRUCTURE eeprom)
        {
            if (m_device == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            foreach (string line in File.ReadAllLines(m_device))
            {
                string[] pair = line.Split(new char[] { '=' }, 2);
                FieldInfo field = typeof(FT_XSERIES_EEPROM_STRUCTURE).GetField(pair[0].Trim());
                if (pair.Length == 2 && field != null)
                {
                    field.SetValue(eeprom, Convert.ChangeType(pair[1].Trim(), field.FieldType, CultureInfo.InvariantCulture));
                }
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS WriteXSeriesEEPROM(FT_XSERIES_EEPROM_STRUCTURE eeprom)
        {
            if (m_device == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            try
            {
                File.WriteAllLines(m_device, typeof(FT_XSERIES_EEPROM_STRUCTURE).GetFields()
                    .Select(f => f.Name + "=" + Convert.ToString(f.GetValue(eeprom), CultureInfo.InvariantCulture)));
            }
            catch (IOException)
            {
                return FT_STATUS.FT_EEPROM_WRITE_FAILED;
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            m_device = null;
            return FT_STATUS.FT_OK;
        }
    }
}
