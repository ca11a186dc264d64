/*
 * Runs both updaters against SimulatedModule and checks the flashed bytes, the last log entry, and
 * that the port ends closed. Each theory sets one fault field on the module and expects an
 * Exception with an exact message, with the port closed afterwards as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace LorsaRex.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void SubUCUpdateFlashesTheImagePaddedWithFF()
        {
            var module = new SimulatedModule();
            var updater = new ZENLELIX6300SubUCUpdater(module);
            var log = new List<Tuple<string, int>>();
            // The handler ignores the update flag; only the last message and its progress are
            // compared.
            updater.OnLog += (msg, pro, update) => log.Add(Tuple.Create(msg, pro));

            updater.Update(ZENLELIX6300ResourceWrapper.SubUCFirmware);

            uint maxUsedAddr;
            byte[] image = HexFileHelper.H86ToBin(ZENLELIX6300ResourceWrapper.SubUCFirmware, out maxUsedAddr);
            // Rounds up to whole blocks: maxUsedAddr 1000 with 256-byte blocks gives (1000 + 255)
            // / 256 = 4 blocks, or 1024 bytes.
            int blocks = (int)(maxUsedAddr + module.BlockSize - 1) / module.BlockSize;
            Assert.Equal(image.Take((int)maxUsedAddr), module.SubUCFlash.Take((int)maxUsedAddr));
            // The tail of the last block, for example bytes 1000..1023, must read 0xFF.
            Assert.All(module.SubUCFlash.Skip((int)maxUsedAddr).Take(blocks * module.BlockSize - (int)maxUsedAddr), b => Assert.Equal(0xFF, b));
            Assert.Equal(Tuple.Create("Update Sub-µC done", 100), log.Last());
            Assert.False(module.IsOpen);
        }

        [Fact]
        public void SafeUCUpdateFlashesTheImageAt0xC00000()
        {
            var module = new SimulatedModule();
            var updater = new ZENLELIX6300SafeUCUpdater(module);
            var log = new List<Tuple<string, int>>();
            updater.OnLog += (msg, pro, update) => log.Add(Tuple.Create(msg, pro));

            updater.Update(ZENLELIX6300ResourceWrapper.SafeUCFirmware);

            uint maxUsedAddr;
            byte[] image = HexFileHelper.H86ToBin(ZENLELIX6300ResourceWrapper.SafeUCFirmware, out maxUsedAddr);
            // The image is compared from SafeUCStart against SafeUCFlash from index 0.
            int length = (int)maxUsedAddr - SimulatedModule.SafeUCStart;
            Assert.Equal(image.Skip(SimulatedModule.SafeUCStart).Take(length), module.SafeUCFlash.Take(length));
            Assert.Equal(Tuple.Create("Update Safe-µC done", 100), log.Last());
            Assert.False(module.IsOpen);
        }

        [Theory]
        [InlineData("software id", "Check bootloader software id:  Failed")]
        [InlineData("no answer", "Unable to communicate with bootloader, please check your jumper settings.")]
        [InlineData("revision", "Check hardware revision:  Failed")]
        [InlineData("block", "Verifying flash: Failed")]
        public void SubUCUpdateStopsOnAWrongAnswer(string fault, string message)
        {
            var module = new SimulatedModule();
            switch (fault)
            {
                // Differs from the expected "AVRBOOT" only in the last character.
                case "software id": module.SoftwareId = "AVRBOOX"; break;
                case "no answer": module.Silent = true; break;
                case "revision": module.HardwareRevision = (byte)'B'; break;
                // Byte 260 is inverted in the read-back, so verification sees a mismatch.
                case "block": module.CorruptReadAt = 260; break;
            }

            var error = Assert.Throws<Exception>(() =>
                new ZENLELIX6300SubUCUpdater(module).Update(ZENLELIX6300ResourceWrapper.SubUCFirmware));

            Assert.Equal(message, error.Message);
            Assert.False(module.IsOpen);
        }

        [Theory]
        [InlineData("bootloader", "Bootloader not OK", false)]
        [InlineData("manufacturer", "Manufacture ID Not OK", false)]
        [InlineData("device", "Device id not OK", false)]
        [InlineData("sum", "Checksum failure", true)]
        public void SafeUCUpdateStopsOnAWrongAnswer(string fault, string message, bool erased)
        {
            var module = new SimulatedModule();
            switch (fault)
            {
                // The first answer becomes 0x00 instead of the default.
                case "bootloader": module.BootloaderAnswer = 0x00; break;
                case "manufacturer": module.ManDevId = new byte[] { 0x20, 0x19, 0x01, 0x38 }; break;
                case "device": module.ManDevId = new byte[] { 0x20, 0x18, 0x01, 0x39 }; break;
                // Every read-back sum is off by one. Only this case expects SafeUCErased, so the
                // sum check comes after the erase.
                case "sum": module.ReadSumError = 1; break;
            }

            var error = Assert.Throws<Exception>(() =>
                new ZENLELIX6300SafeUCUpdater(module).Update(ZENLELIX6300ResourceWrapper.SafeUCFirmware));

            Assert.Equal(message, error.Message);
            Assert.Equal(erased, module.SafeUCErased);
            // The port must be closed even after a thrown failure.
            Assert.False(module.IsOpen);
        }
    }
}
