/*
 * Tracks whether three load kinds match and reports the result as text; all flags start false.
 */
namespace NorteTec.Models
{
    public class ModelValidator
    {
        public bool pointLoadsValid { get; set; } = false;

        public bool distributedLoadsValid { get; set; } = false;

        public bool platePressuresValid { get; set; } = false;

        /// <summary>
        /// Appends one phrase per false flag, each ending in a space. With only pointLoadsValid
        /// true the result is "Line Loads are not matching Area Loads are not matching ". Only when
        /// all three flags are true does the empty message become "Valid".
        /// </summary>
        public string isAllValid()
        {
            string message = "";
            if(pointLoadsValid == false)
            {
                message = "Point Loads are not matching ";
            }
            if (distributedLoadsValid == false)
            {
                message += "Line Loads are not matching ";
            }
            if (platePressuresValid == false)
            {
                message += "Area Loads are not matching ";
            }
            if (message == "")
            {
                message = "Valid";
            }
            return message;
        }
    }
}
