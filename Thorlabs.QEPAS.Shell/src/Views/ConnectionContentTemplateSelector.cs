/*
 * Picks the data template for a connection view model: a USB view model gets USBTemplate and an
 * Ethernet one gets EthernetTemplate. Any other item, including null, gets null.
 */
using System.Windows;
using System.Windows.Controls;
using Thorlabs.QEPAS.Shell.ViewModels;

namespace Thorlabs.QEPAS.Shell.Views;

public class ConnectionContentTemplateSelector : DataTemplateSelector
{
    public DataTemplate USBTemplate
    {
        get;
        set;
    }

    public DataTemplate EthernetTemplate
    {
        get;
        set;
    }

    #region Override Functions

    public override DataTemplate SelectTemplate (object item,
                                                 DependencyObject container)
    {
        if (item is USBConnectionViewModel)
        {
            return USBTemplate;

        }

        if (item is EthernetConnectionViewModel)
        {
            return EthernetTemplate;
        }

        // An unassigned template property also yields null here.
        return null;
    }

    #endregion
}
