namespace Thorlabs.QEPAS.Shared
{
    public static class ThorlabsProduct
    {
        /// <summary>
        /// The short name shown in the main window's title.
        /// </summary>
        public const string ProductShortDisplayName = "QEPAS";
    }
}
