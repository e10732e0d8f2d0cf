/*
 * Declares Kernel32 calls and flag values used to open a USB device as a file handle, move its
 * file pointer, do blocking or overlapped reads and writes, and wait for, cancel or reset
 * overlapped work; SetLastError lets callers fetch the Win32 error code after any call.
 */
using System;
using System.Runtime.InteropServices;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// Summary description for FileUtilsUSB.
    /// </summary>
    public class FileUtilsUSB
    {
        /// <summary>
        /// enum for file stream
        /// </summary>
        public enum MOVE_METHOD : int { FILE_BEGIN = 0, FILE_CURRENT = 1, FILE_END = 2, }

        // see winerror.h for list of these
        public enum Win32_IOErrors : int { NO_ERROR = 0, ERROR_INVALID_HANDLE = 6, ERROR_BAD_LENGTH = 24, ERROR_GEN_FAILURE = 31, ERROR_IO_PENDING = 997 } //These are the most common

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern int CloseHandle(IntPtr h);


        /// <summary>
        /// Returns INVALID_HANDLE_VALUE (-1) on failure rather than zero.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern IntPtr CreateFile(string lpFileName, UInt32 dwDesiredAccess, UInt32 dwShareMode, IntPtr lpSecurityAttributes, UInt32 dwCreationDisposition, UInt32 dwFlagsAndAttributes, IntPtr hTemplateFile);


        public const UInt32 OPEN_EXISTING = 3;
        public const UInt32 GENERIC_READ = 0x80000000;
        public const UInt32 GENERIC_WRITE = 0x40000000;
        /// <summary>
        /// Shares its value with GENERIC_WRITE, which is valid because it goes in
        /// dwFlagsAndAttributes, not dwDesiredAccess.
        /// </summary>
        public const UInt32 FILE_FLAG_OVERLAPPED = 0x40000000;

        public const UInt32 FILE_ATTRIBUTE_NORMAL = 128;
        public const UInt32 FILE_SHARE_READ = 0x00000001;
        public const UInt32 FILE_SHARE_WRITE = 0x00000002;

        // for USB
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern UInt32 SetFilePointer(IntPtr hFile, Int32 lDistanceToMove, [In] ref Int32 lpDistanceToMoveHigh, MOVE_METHOD dwMoveMethod);

        /// <summary>
        /// The BOOL results come back as int, nonzero meaning success; the data pointer must
        /// address at least size bytes that stay fixed until the read completes.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern int ReadFile(IntPtr dev, IntPtr data, UInt32 size, ref UInt32 done, IntPtr over);

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern int WriteFile(IntPtr dev, Byte[] data, UInt32 size, ref UInt32 done, IntPtr over);

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern int WriteFile(IntPtr dev, IntPtr data, UInt32 size, ref UInt32 done, IntPtr over);

        /// <summary>
        /// A nonzero bWait blocks until the overlapped operation ends; done then holds the byte
        /// count.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public unsafe static extern int GetOverlappedResult(IntPtr dev, System.Threading.NativeOverlapped * over, ref UInt32 done, int bWait);

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern int CancelIo(IntPtr dev);

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern int ResetEvent(IntPtr dev);
    }
}
