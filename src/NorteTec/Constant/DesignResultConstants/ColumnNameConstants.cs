namespace NorteTec.Constant.DesignResultConstants
{
    /// <summary>
    /// Column headers of the member design ratio table.
    /// </summary>
    public static class ColumnNameConstants
    {
        public const string COLUMN_NM_AXIAL_TENSION = "Axial Tension";
        public const string COLUMN_NM_AXIAL_COMPRESSION = "Axial Compression";
    }
}
