/*
 * Brings the EEPROM of the first FTDI X-series device found into one fixed configuration and
 * reports the outcome as a message string instead of throwing. checkEEPROM counts the devices,
 * fetches the device list and opens the first device by serial number. It then reads that device's
 * EEPROM and compares twelve fields against a target struct. It writes the target values only when
 * at least one field differs. Once the open succeeds, every return path closes the device.
 */
using System;
using System.Linq;
using FTD2XX_NET;
using System.Windows.Forms;

namespace EEPROMChecker
{
    public class EEPROMChecker
    {
        /// <summary>
        /// Failures come back as returned text rather than exceptions, so callers can tell success
        /// from failure only by the message.
        /// </summary>
        public string checkEEPROM()
        {
            FTDI ftdi_device = new FTDI();
            // Holds the target settings and serves only as the comparison reference; this struct
            // itself is never written to the device.
            FTDI.FT_XSERIES_EEPROM_STRUCTURE ee_data = new FTDI.FT_XSERIES_EEPROM_STRUCTURE();

            ee_data.SelfPowered = false;
            ee_data.MaxPower = 500;
            ee_data.RemoteWakeup = false;
            ee_data.PullDownEnable = false;
            ee_data.SerNumEnable = true;
            ee_data.BCDEnable = 1;
            ee_data.BCDForceCbusPWREN = 0;
            ee_data.BCDDisableSleep = 0;
            ee_data.Cbus0 = 14;
            ee_data.Cbus1 = 0;
            ee_data.Cbus2 = 0;
            ee_data.Cbus3 = 0;

            FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK;
            uint numDevices = 0;

            try
            {
                ftStatus = ftdi_device.GetNumberOfDevices(ref numDevices);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    return "Could not enumerate connected FTDIs.";
                }

                // When numDevices is zero this array is empty, so devices[0] below throws and the
                // catch block turns that into its returned message.
                FTDI.FT_DEVICE_INFO_NODE[] devices = new FTDI.FT_DEVICE_INFO_NODE[numDevices];

                ftStatus = ftdi_device.GetDeviceList(devices);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    return "Could not locate FTDI.\nStatus code: " + ftStatus;
                }

                // Only the first listed device is handled; any other connected devices are
                // ignored.
                ftStatus = ftdi_device.OpenBySerialNumber(devices[0].SerialNumber);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    return "Could not establish communication to FTDI.\nStatus code: " + ftStatus;
                }

                FTDI.FT_XSERIES_EEPROM_STRUCTURE cur_data = new FTDI.FT_XSERIES_EEPROM_STRUCTURE();

                ftStatus = ftdi_device.ReadXSeriesEEPROM(cur_data);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    ftdi_device.Close();
                    return "Could not read X-Series EEPROM data from FTDI.\nStatus code: " + ftStatus;
                }

                // A mismatch in any one of the twelve fields leads to a rewrite, so a device that
                // already matches is never written.
                if (cur_data.SelfPowered == ee_data.SelfPowered &&
                    cur_data.MaxPower == ee_data.MaxPower &&
                    cur_data.RemoteWakeup == ee_data.RemoteWakeup &&
                    cur_data.PullDownEnable == ee_data.PullDownEnable &&
                    cur_data.SerNumEnable == ee_data.SerNumEnable &&
                    cur_data.BCDEnable == ee_data.BCDEnable &&
                    cur_data.BCDForceCbusPWREN == ee_data.BCDForceCbusPWREN &&
                    cur_data.BCDDisableSleep == ee_data.BCDDisableSleep &&
                    cur_data.Cbus0 == ee_data.Cbus0 &&
                    cur_data.Cbus1 == ee_data.Cbus1 &&
                    cur_data.Cbus2 == ee_data.Cbus2 &&
                    cur_data.Cbus3 == ee_data.Cbus3)
                {
                    ftdi_device.Close();
                    return "Your FTDI is up-to-date.";
                }
                else
                {
                    // The target values are copied into the struct just read, so any fields the
                    // read returned and that are not set here are written back unchanged.
                    cur_data.SelfPowered = false;
                    cur_data.MaxPower = 500;
                    cur_data.RemoteWakeup = false;
                    cur_data.PullDownEnable = false;
                    cur_data.SerNumEnable = true;
                    cur_data.BCDEnable = 1;
                    cur_data.BCDForceCbusPWREN = 0;
                    cur_data.BCDDisableSleep = 0;
                    cur_data.Cbus0 = 14;
                    cur_data.Cbus1 = 0;
                    cur_data.Cbus2 = 0;
                    cur_data.Cbus3 = 0;

                    ftStatus = ftdi_device.WriteXSeriesEEPROM(cur_data);
                    if (ftStatus != FTDI.FT_STATUS.FT_OK)
                    {
                        ftdi_device.Close();
                        return "Could not write X-Series EEPROM data to FTDI.\nStatus code: " + ftStatus;
                    }
                }

                ftdi_device.Close();
                return "Your FTDI was successfully updated.";
            }
            catch (Exception e)
            {
                // Any exception from the driver wrapper ends up here, and the device is closed on
                // this path too.
                ftdi_device.Close();
                return "Could not reprogram FTDI: " + e.Message;
            }
        }
    }
}
