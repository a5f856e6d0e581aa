/*
 * Checks that Installer.Install writes a libpthread.dll whose PE machine field matches the
 * requested architecture, and that NotSet falls back to the test process's own bitness.
 */
using System;
using System.IO;
using Ixlano.Library;
using Xunit;

namespace Ixlano.LibraryInstaller.Tests
{
    public class InstallerTests
    {
        private const ushort I386 = 0x14c;
        private const ushort Amd64 = 0x8664;

        /// <summary>
        /// Reads the machine field of the PE header that the installer wrote.
        /// </summary>
        private static ushort InstalledMachine()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libpthread.dll");
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                // Offset 0x3c holds the file offset of the PE signature.
                reader.BaseStream.Seek(0x3c, SeekOrigin.Begin);
                reader.BaseStream.Seek(reader.ReadInt32(), SeekOrigin.Begin);
                // The signature is "PE" followed by two zero bytes, read little-endian.
                Assert.Equal(0x00004550u, reader.ReadUInt32());
                // The machine field comes directly after the signature.
                return reader.ReadUInt16();
            }
        }

        [Theory]
        [InlineData(ArchitectureType.Win32, false)]
        [InlineData(ArchitectureType.x64, true)]
        [InlineData(ArchitectureType.NotSet, null)]
        public void InstallWritesTheCopyOfTheChosenArchitecture(ArchitectureType architecture, bool? is64Bit)
        {
            Installer.Install(architecture);

            // A null expectation means NotSet, so the process bitness decides.
            Assert.Equal((is64Bit ?? Environment.Is64BitProcess) ? Amd64 : I386, InstalledMachine());
        }
    }
}
