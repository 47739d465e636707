/*
 * Side placements and content display modes: automatic full area, automatic docking or manual.
 */
namespace Thorlabs.QEPAS.Share
{

    public enum Placement
    {
        Top,
        Left,
        Bottom,
        Right
    }


    public enum ShowContentMode
    {
        AutoFullArea,
        AutoDock,
        Manually
    }
}
