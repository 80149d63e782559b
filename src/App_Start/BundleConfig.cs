using System.Web.Optimization;

namespace SPR.WebAPI
{
    public class BundleConfig
    {
        // The API serves no scripts or styles: nothing to bundle.
        public static void RegisterBundles(BundleCollection bundles)
        {
        }
    }
}
