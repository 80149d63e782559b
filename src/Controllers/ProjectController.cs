/*
 * Declares a Web API controller deriving from ApiController with no members of its own.
 */
using System.Net.Http;
using System.Web;
using System.Web.Http;
using EMSPR.Model;
using EMSPR.IBLL;
using EMSPR.DALFactory;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;
using EMSPR.Common;
using System.Data.SqlClient;
using Dapper;
using System.Data.Entity;

namespace SPR.WebAPI.Controllers
{
    public class ProjectController : ApiController
    {
    }
}
