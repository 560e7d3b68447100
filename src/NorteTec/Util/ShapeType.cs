namespace NorteTec.Util
{
    /// <summary>
    /// Shape type of the drawn object.
    /// </summary>
    public enum ShapeType
    {
        LINE
    }
}
