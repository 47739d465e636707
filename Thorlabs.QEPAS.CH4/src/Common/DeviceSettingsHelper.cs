/*
 * Maps an O2 choice between its list index and its label both ways; any unknown input gives null.
 */
namespace Thorlabs.QEPAS.CH4.Common
{
    public static class DeviceSettingsHelper
    {
        public static string GetO2ByIndex(int index)
        {
            return index switch
            {
                0 => "No",
                1 => "Ambient",
                _ => null
            };
        }
        /// <summary>
        /// Matching is exact and case-sensitive, so "ambient" returns null.
        /// </summary>
        public static int? GetIndexByO2(string o2)
        {
            return o2 switch
            {
                "No" => 0,
                "Ambient" => 1,
                _ => null
            };
        }
    }
}
