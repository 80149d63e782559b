// Runs SwaggerConfig.Register before the application starts, as the Swagger package's start code does.
[assembly: System.Web.PreApplicationStartMethod(typeof(SPR.WebAPI.SwaggerConfig), "Register")]
