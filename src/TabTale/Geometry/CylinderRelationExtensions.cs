/*
 * Casts a Cylinder.Relation to its declaration index: Before 0, Near 1, Within 2, After 3.
 */
namespace TabTale.Geometry
{
    public static class CylinderRelationExtensions
    {
        public static int ToInt(this Cylinder.Relation _this)
        {
            return (int) _this;
        }
    }
}
