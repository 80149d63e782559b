// Entry point of the stand-in HTTP services (Services/Services.cs), run by run.sh from the web root
// until killed; the library parts of this assembly are referenced by SPR.WebAPI.
namespace SPR.Stubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Services.Services.Run(args.Length > 0 ? args[0] : "Web.config");
        }
    }
}
