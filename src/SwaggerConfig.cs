/*
 * Turns on Swashbuckle for the global Web API configuration, with one API version, XML comments
 * read from the bin folder and a UI that gets an injected script from an embedded resource.
 * AddAuthTokenHeaderParameter runs for each operation and adds an optional Authorization header
 * wherever an authorization filter applies.
 */
using Swashbuckle.Application;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using SPR.WebAPI.Models;

namespace SPR.WebAPI
{
  public class SwaggerConfig
  {
    public static void Register()
    {
        var thisAssembly = typeof(SwaggerConfig).Assembly;

        GlobalConfiguration.Configuration
            .EnableSwagger(c =>
                {
                    c.SingleApiVersion("v1", "SPR.WebAPI");
                    c.IncludeXmlComments(GetXmlCommentsPath());
                    c.OperationFilter<AddAuthTokenHeaderParameter>();
                }).EnableSwaggerUi(c =>
                {
                    c.DocumentTitle("系统开发接口");
                    c.InjectJavaScript(thisAssembly, "SPR.WebAPI.Scripts.Swagger.swagger_lang.js");
                });
    }

    private static string GetXmlCommentsPath()
    {
        // Resolves to bin/SPR.WebAPI.XML under the application base directory, so the XML
        // documentation file has to be built into that folder.
        return String.Format(@"{0}/bin/SPR.WebAPI.XML", AppDomain.CurrentDomain.BaseDirectory);
    }
  }
}

namespace SPR.WebAPI.Models
{
    public class AddAuthTokenHeaderParameter : Swashbuckle.Swagger.IOperationFilter
    {
        public void Apply(Swashbuckle.Swagger.Operation operation, Swashbuckle.Swagger.SchemaRegistry schemaRegistry, System.Web.Http.Description.ApiDescription apiDescription)
        {
            if (operation.parameters == null)
            {
                operation.parameters = new List<Swashbuckle.Swagger.Parameter>();
            }

            // Looks at the whole filter pipeline, so authorization filters registered globally, on
            // the controller or on the action all count.
            bool hasAuth = (apiDescription.ActionDescriptor).GetFilterPipeline()
                .Select(filterInfo => filterInfo.Instance)
                .Any(filter => filter is System.Web.Http.Filters.IAuthorizationFilter);

            // Only an AllowAnonymous attribute on the action itself suppresses the header; one on
            // the controller does not.
            bool hasSkipAuth = apiDescription.ActionDescriptor.GetCustomAttributes<System.Web.Http.AllowAnonymousAttribute>().Any();

            if (hasAuth && !hasSkipAuth)
            {
                operation.parameters.Add(new Swashbuckle.Swagger.Parameter
                {
                    name = "Authorization",
                    @in = "header",
                    description = "Token",
                    required = false,
                    type = "string"
                });
            }
        }
    }
}
