using System;
using System.Runtime.InteropServices;

namespace IconOverlayHandlers
{
    // Provides interoperability with the Windows Shell.
    public sealed class ShellInterop
    {
        /// <summary>
        /// Declared with no SetLastError, so a failing call leaves no error code to read
        /// afterwards.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern void SHChangeNotify(int eventID, uint flags, IntPtr item1, IntPtr item2);

        // This is a static class and cannot be instantiated.
        private ShellInterop() { }
    }
}
