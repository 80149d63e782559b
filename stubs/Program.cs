// Entry point of the stand-in HTTP services (see Services/); the library parts of this assembly
// are referenced by SPR.WebAPI.
namespace SPR.Stubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
        }
    }
}
