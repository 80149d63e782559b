// Stands in for Swashbuckle (classic Swashbuckle.Core): the configuration members SwaggerConfig
// calls, which record the settings, and the document types an operation filter sees. No document
// or UI is served.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Http;
using Swashbuckle.Swagger;

namespace Swashbuckle.Application
{
    public static class HttpConfigurationExtensions
    {
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration config, Action<SwaggerDocsConfig> configure)
        {
            var docs = new SwaggerDocsConfig();
            configure(docs);
            config.Properties["Swagger"] = docs;
            return new SwaggerEnabledConfiguration(config);
        }
    }

    public class SwaggerEnabledConfiguration
    {
        readonly HttpConfiguration config;

        public SwaggerEnabledConfiguration(HttpConfiguration config)
        {
            this.config = config;
        }

        public void EnableSwaggerUi(Action<SwaggerUiConfig> configure)
        {
            var ui = new SwaggerUiConfig();
            configure(ui);
            config.Properties["SwaggerUi"] = ui;
        }
    }

    public class SwaggerDocsConfig
    {
        public string Version, Title;
        public List<string> XmlCommentsPaths = new List<string>();
        public List<IOperationFilter> OperationFilters = new List<IOperationFilter>();

        public void SingleApiVersion(string version, string title)
        {
            Version = version;
            Title = title;
        }

        public void IncludeXmlComments(string path)
        {
            XmlCommentsPaths.Add(path);
        }

        public void OperationFilter<T>() where T : IOperationFilter, new()
        {
            OperationFilters.Add(new T());
        }
    }

    public class SwaggerUiConfig
    {
        public string Title;
        public List<string> Scripts = new List<string>();

        public void DocumentTitle(string title)
        {
            Title = title;
        }

        public void InjectJavaScript(Assembly assembly, string resourceName)
        {
            // The assembly argument is ignored and only the resource name is kept, whereas
            // Swashbuckle reads the script from that assembly's embedded resource when the UI is
            // served.
            Scripts.Add(resourceName);
        }
    }
}

namespace Swashbuckle.Swagger
{
    public interface IOperationFilter
    {
        void Apply(Operation operation, SchemaRegistry schemaRegistry, System.Web.Http.Description.ApiDescription apiDescription);
    }

    public class Operation
    {
        public IList<Parameter> parameters;
    }

    public class Parameter
    {
        public string name, @in, description, type;
        public bool? required;
    }

    public class SchemaRegistry
    {
    }
}

// The code names this namespace in using lines; no attribute of it is used.
namespace Swashbuckle.Swagger.Annotations { internal static class Placeholder { } }
