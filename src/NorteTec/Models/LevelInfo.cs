/*
 * Pairs an integer level id and an associated type string with an S3D_Id integer.
 */
namespace NorteTec.Models
{
    public class LevelInfo
    {
        public int LevelId { get; set; }

        public string AssociatedType { get; set; }

        public int S3D_Id { get; set; }
    }
}
