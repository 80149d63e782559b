/*
 * Web API controller with fixed sample actions. Both GET actions return constant strings.
 */
using EMSPR.Model;
using EMSPR.IBLL;


using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Filters;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// Routed by convention as api/values.
    /// </summary>
    public class ValuesController : ApiController
    {
        // GET api/values
        public IEnumerable<string> Get()
        {
            // The same two values on every call.
            return new string[] { "value1", "value2" };
        }

        // GET api/values/5
        public string Get(int id)
        {
            // The id is ignored. POST, PUT and DELETE below do nothing.
            return "value";
        }

        // POST api/values
        public void Post([FromBody]string value)
        {
        }

        // PUT api/values/5
        public void Put(int id, [FromBody]string value)
        {
        }

        // DELETE api/values/5
        public void Delete(int id)
        {
        }
    }
}
