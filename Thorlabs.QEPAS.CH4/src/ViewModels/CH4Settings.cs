using Thorlabs.QEPAS.CH4.Services;

namespace Thorlabs.QEPAS.CH4.ViewModels
{
    /// <summary>
    /// The user's choices of the settings panel, as the settings file holds them.
    /// </summary>
    public class CH4Settings
    {
        public UpdateRate UpdateRate { get; set; }

        public int O2Idx { get; set; }

        public bool IsAutoRange { get; set; }

        public bool IsHighSensitivity { get; set; }

        public AlertService.AlertMode AlertMode { get; set; }

        public float HighAlertLimit { get; set; }

        public float HighClearLimit { get; set; }

        public float LowAlertLimit { get; set; }

        public float LowClearLimit { get; set; }

        public string LoggingFilePath { get; set; }
    }
}
