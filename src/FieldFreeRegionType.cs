/*
 * Field-free region choice; Any, at 2, follows the two regions.
 */
namespace Brimerel.Prometheus.IoWrapper
{
    public enum FieldFreeRegionType
    {
        FieldFreeRegion1,

        FieldFreeRegion2,

        Any
    }
}
