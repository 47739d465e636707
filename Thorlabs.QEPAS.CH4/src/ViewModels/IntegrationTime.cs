/*
 * Integration time choices whose numeric values are milliseconds, e.g. s3 is 3000.
 */
namespace Thorlabs.QEPAS.CH4.ViewModels
{
    public enum IntegrationTime
    {
        ms100 = 100,
        ms300 = 300,
        s1 = 1000,
        s3 = 3000,
        s10 = 10000
    }
}
