/*
 * Writes a native library embedded as a resource to libpthread.dll in the application's base
 * directory, and requires administrator rights to do so. Install checks elevation first. It then
 * turns NotSet into the running process's bitness and picks the matching resource bytes. Finally
 * it copies those bytes through a memory stream into a newly created file, replacing any existing
 * one.
 */
using System;
using System.IO;
using System.Security.Principal;
using Ixlano.LibraryInstaller.Properties;

namespace Ixlano.Library
{
    public static class Installer
    {
        /// <summary>
        /// Evaluated on each read, by asking whether the current Windows identity belongs to the
        /// built-in Administrators role.
        /// </summary>
        private static bool IsElevated
        {
            get
            {
                WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public static void Install(ArchitectureType architecture = ArchitectureType.NotSet)
        {
            if (!IsElevated)
            {
                throw new Exception("The Ixlano.Library.Installer is only available in Admin mode.");
            }

            ArchitectureType targetArchitecture = architecture;
            // Example: a 64-bit process passing NotSet gets x64, so the X64 resource is written.
            if (architecture == ArchitectureType.NotSet)
            {
                if (Environment.Is64BitProcess)
                {
                    targetArchitecture = ArchitectureType.x64;
                }
                else
                {
                    targetArchitecture = ArchitectureType.Win32;
                }
            }

            byte[] buffer = null;
            switch (targetArchitecture)
            {
                // Win32 is served by the resource named X86.
                case ArchitectureType.Win32:
                    buffer = Resources.libpthread_X86;
                    break;

                case ArchitectureType.x64:
                    buffer = Resources.libpthread_X64;
                    break;
            }

            string destinationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"libpthread.dll");
            MemoryStream memoryStream = new MemoryStream(buffer);
            FileStream fileStream = File.Create(destinationPath);
            try
            {
                memoryStream.Seek(0, SeekOrigin.Begin);
                memoryStream.CopyTo(fileStream);
            }
            finally
            {
                // Closing in finally releases the file handle even when the copy throws.
                fileStream.Close();
                fileStream.Dispose();
            }
            memoryStream.Close();
            memoryStream.Dispose();
        }
    }
}

/// <summary>
/// NotSet tells Install to follow the running process's bitness.
/// </summary>
public enum ArchitectureType
{
    NotSet,
    Win32,
    x64
}
