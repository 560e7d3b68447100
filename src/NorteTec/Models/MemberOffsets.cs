/*
 * Holds six end offsets as strings, an A and a B value for each of x, y and z, each defaulting to
 * "0". The parameterless constructor keeps those defaults, one constructor copies six strings, and
 * one reads them from a dynamic object.
 */
namespace NorteTec.Models
{
    public class MemberOffsets
    {
        public string Offset_Ax { get; set; } = "0";
        public string Offset_Bx { get; set; } = "0";
        public string Offset_Ay { get; set; } = "0";
        public string Offset_By { get; set; } = "0";
        public string Offset_Az { get; set; } = "0";
        public string Offset_Bz { get; set; } = "0";

        public MemberOffsets() { }

        /// <summary>
        /// Keys start with a lower-case "offset_" and are resolved at runtime. Whatever each lookup
        /// returns, including null, replaces the "0" default.
        /// </summary>
        public MemberOffsets(dynamic member)
        {
            Offset_Ax = member["offset_Ax"];
            Offset_Bx = member["offset_Bx"];

            Offset_Ay = member["offset_Ay"];
            Offset_By = member["offset_By"];

            Offset_Az = member["offset_Az"];
            Offset_Bz = member["offset_Bz"];
        }

        public MemberOffsets(
                        string offset_Ax,
                        string offset_Bx,
                        string offset_Ay,
                        string offset_By,
                        string offset_Az,
                        string offset_Bz)
        {
            Offset_Ax = offset_Ax;
            Offset_Bx = offset_Bx;

            Offset_Ay = offset_Ay;
            Offset_By = offset_By;

            Offset_Az = offset_Az;
            Offset_Bz = offset_Bz;
        }
    }
}
