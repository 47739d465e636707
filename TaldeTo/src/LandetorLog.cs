namespace TaldeTo
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// DLL wrapper to call LandetorLogger C Dll functions
    /// </summary>
    public static class NativeLoggerWrapper
    {
        /// <summary>
        /// Both names bind the same entry points, and a process can load only the build matching
        /// its own bitness.
        /// </summary>
        const string dllName_x86 = "LandetorLogger_x86.dll";
        const string dllName_x64 = "LandetorLogger_x64.dll";

        /// <summary>
        /// Sets LandetorLog configuration.
        /// </summary>
        /// <param name="config">Byte array containing configuration parameters.</param>
        /// <returns>0 upon success or a non zero error value</returns>
        [DllImport(dllName_x86, EntryPoint = @"SetLogConfig", CallingConvention = CallingConvention.Cdecl)]
        static extern long SetLogConfig_x86(byte[] config);

        /// <summary>
        /// Writes message to log file if configuration permits it.
        /// </summary>
        /// <param name="level">Log Level supplied by <see cref="LandetorLogLevel"/></param>
        /// <param name="msg">Message in byte array to be logged </param>
        /// <returns>0 upon success or a non zero error value</returns>
        [DllImport(dllName_x86, EntryPoint = @"WriteLog", CallingConvention = CallingConvention.Cdecl)]
        static extern long WriteLog_x86(LandetorLogLevel level, byte[] msg);

        /// <summary>
        /// Same entry points and calling convention as the x86 imports; only the library file
        /// differs.
        /// </summary>
        [DllImport(dllName_x64, EntryPoint = @"SetLogConfig", CallingConvention = CallingConvention.Cdecl)]
        static extern long SetLogConfig_x64(byte[] config);

        [DllImport(dllName_x64, EntryPoint = @"WriteLog", CallingConvention = CallingConvention.Cdecl)]
        static extern long WriteLog_x64(LandetorLogLevel level, byte[] msg);

        /// <summary>
        /// Calls the 64 or 32-bit version of SetLogConfig, depending on the process bitness
        /// </summary>
        /// <param name="config">Byte array containing configuration parameters.</param>
        /// <returns>0 upon success or a non zero error value</returns>
        public static long SetLogConfig(byte[] config)
        {
            // IntPtr.Size is 8 only in a 64-bit process, so any other size takes the 32-bit
            // library. DllImport resolves a library on first call, so only the build matching the
            // process needs to be present.
            if (8 != IntPtr.Size)
            {
                // The array is passed as a pointer with no length, so the library must find the
                // end of the configuration from its contents.
                return SetLogConfig_x86(config);
            }
            else
            {
                return SetLogConfig_x64(config);
            }
        }

        /// <summary>
        ///  Calls the 64 or 32-bit version of WriteLog, depending on the process bitness
        /// </summary>
        /// <param name="level">Log Level supplied by <see cref="LandetorLogLevel"/></param>
        /// <param name="msg">Message in byte array to be logged </param>
        /// <returns>0 upon success or a non zero error value</returns>
        public static long WriteLog(LandetorLogLevel level, byte[] msg)
        {
            // Same bitness test as SetLogConfig, so both calls always go to the same library build
            // within one process.
            if (8 != IntPtr.Size)
            {
                // The message also goes with no length, so its bytes must carry whatever end
                // marker the library expects.
                return WriteLog_x86(level, msg);
            }
            else
            {
                return WriteLog_x64(level, msg);
            }
        }
    }

    /// <summary>
    /// Each level is a single bit, so levels can be combined with bitwise OR into a mask.
    /// </summary>
    public enum LandetorLogLevel
    {
        Global  = 0x01,  /* Bit mask for controlling messages at global level*/
        Trace   = 0x02,  /* Bit mask for controlling messages at Trace level*/
        Debug   = 0x04,  /* Bit mask for controlling messages at Debug level*/
        Fatal   = 0x08,  /* Bit mask for controlling messages at Fatal level*/
        Error   = 0x10,  /* Bit mask for controlling messages at Error level*/
        Warning = 0x20,  /* Bit mask for controlling messages at Warning level*/
        Verbose = 0x40,  /* Bit mask for controlling messages at Verbose level*/
        Info    = 0x80,  /* Bit mask for controlling messages at Info level*/
        Unknown = 0x3F2,  /* Unknown Log Level, should not be used in any function call*/
    }
}
