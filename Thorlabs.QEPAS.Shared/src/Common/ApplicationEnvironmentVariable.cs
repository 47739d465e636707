namespace Thorlabs.QEPAS.Shared.Common
{
    /// <summary>
    /// The program's settings that the modules read, registered once by the Shell.
    /// </summary>
    public class ApplicationEnvironmentVariable
    {
        public TimeIndication TimeIndication { get; set; }

        public PressureUnit PressureUnit { get; set; }

        public FlowUnit FlowUnit { get; set; }

        public bool IsDebugMode { get; set; }

        /// <summary>
        /// Socket timeout of the device commands in milliseconds, 500 to 30000.
        /// </summary>
        public uint ListTimeOut { get; set; }
    }
}
