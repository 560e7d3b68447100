namespace ElleTro.Constant
{
    public class Constants
    {
        public class Enums
        {
            public enum MaterialClass
            {
                Concrete,
                Wood,
                Steel,
                Other
            }
        }
    }
}
