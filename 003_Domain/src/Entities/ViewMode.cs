/*
 * Two view modes: TV is 0 and the default, VR is 1.
 */
namespace Domain.Entities
{
    public enum ViewMode
    {
        TV,
        VR
    }
}
