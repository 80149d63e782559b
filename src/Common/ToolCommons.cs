namespace SPR.WebAPI.Common
{
    public static class ToolCommons
    {
        /// <summary>
        /// The folder of the web application, ending with a separator.
        /// </summary>
        public static string GetProjectPath()
        {
            return System.AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
