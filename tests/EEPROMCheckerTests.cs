/*
 * Runs EEPROMChecker against adapters that are files in a fresh temporary folder named by
 * FTD2XX_DEVICES. That variable is process-wide, which is why parallel test runs are switched off.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class EEPROMCheckerTests
    {
        /// <summary>
        /// Every serial gets the same EEPROM text, and its SelfPowered, MaxPower and Cbus0 all
        /// differ from what the first test expects after rewriting, so each adapter starts out
        /// needing an update. Passing no serials leaves the folder empty.
        /// </summary>
        private static string devices(params string[] serials)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            foreach (string serial in serials)
            {
                File.WriteAllText(Path.Combine(folder, serial), "SelfPowered=True\nMaxPower=100\nCbus0=0\n");
            }
            Environment.SetEnvironmentVariable("FTD2XX_DEVICES", folder);
            return folder;
        }

        [Fact]
        public void Mismatched_EEPROM_is_rewritten_then_up_to_date()
        {
            string folder = devices("FT1");

            Assert.Equal("Your FTDI was successfully updated.", new EEPROMChecker.EEPROMChecker().checkEEPROM());
            string written = File.ReadAllText(Path.Combine(folder, "FT1"));
            Assert.Contains("Cbus0=14", written);
            Assert.Contains("MaxPower=500", written);
            Assert.Contains("SelfPowered=False", written);
            // The second run reads back the rewritten file and finds it already matching.
            Assert.Equal("Your FTDI is up-to-date.", new EEPROMChecker.EEPROMChecker().checkEEPROM());
        }

        [Fact]
        public void Failed_EEPROM_write_is_not_reported_as_updated()
        {
            string folder = devices("FT1");

            // Held open for reading only, the adapter's EEPROM cannot be written.
            using (new FileStream(Path.Combine(folder, "FT1"), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The read-only handle makes the stub's write raise IOException, which the stub
                // reports as FT_EEPROM_WRITE_FAILED.
                Assert.StartsWith("Could not write X-Series EEPROM data to FTDI.", new EEPROMChecker.EEPROMChecker().checkEEPROM());
            }
        }

        [Fact]
        public void No_adapter_cannot_be_reprogrammed()
        {
            devices();

            Assert.StartsWith("Could not reprogram FTDI:", new EEPROMChecker.EEPROMChecker().checkEEPROM());
        }
    }
}
