using System.Net.Http;

namespace SPR.WebAPI
{
    /// <summary>
    /// First message handler of every Web API request; passes the request on unchanged.
    /// </summary>
    public class DefaultHandler : DelegatingHandler
    {
    }
}
