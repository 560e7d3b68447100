namespace NorteTec.Models
{
    /// <summary>
    /// Units for BaseUtil.GetConversionUnit.
    /// </summary>
    public enum UnitsEnum
    {
        METERS,
        MILLIMETERS,
        FEET,
        INCHES,
        KIPS,
        KIPPERFEET,
        SQUAREMILLIMETERS,
        MILLIMETERSTOTHEFOURTHPOWER,
        KILONEWTONSPERCUBICMETER,
        NEWTONSPERSQUAREMILLIMETER
    }
}
