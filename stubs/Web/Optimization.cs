// Stands in for System.Web.Optimization (bundling): holds the registered bundles and their files;
// nothing is bundled or minified.
using System.Collections.Generic;

namespace System.Web.Optimization
{
    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();
    }

    public class BundleCollection : List<Bundle>
    {
    }

    public class Bundle
    {
        public Bundle(string virtualPath)
        {
            Path = virtualPath;
        }

        public string Path { get; }
        public List<string> Files { get; } = new List<string>();

        public Bundle Include(params string[] virtualPaths)
        {
            Files.AddRange(virtualPaths);
            return this;
        }
    }

    public class ScriptBundle : Bundle
    {
        /// <summary>
        /// The library's ScriptBundle attaches a JavaScript minify transform; this one attaches
        /// none.
        /// </summary>
        public ScriptBundle(string virtualPath) : base(virtualPath) { }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath) : base(virtualPath) { }
    }
}
