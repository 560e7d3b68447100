namespace NorteTec.Services
{
    public partial class SkyCivToRevitService
    {
    }
}
