using System.Linq;
using System.Web.Http.Controllers;
using Spring.Web.Mvc;
using SPR.WebAPI;
using Xunit;

namespace SPR.WebAPI.Tests
{
    public class ControllerWiringTests
    {
        // Every controller that Web API asks the resolver for gets each of its services and each
        // controller it holds; a service without an implementation with a parameterless
        // constructor leaves its property null.
        [Fact]
        public void Every_controller_gets_its_services_and_held_controllers()
        {
            var app = typeof(WebApiApplication).Assembly;
            var resolver = new AutowireResolver();
            foreach (var type in app.GetTypes().Where(t => typeof(IHttpController).IsAssignableFrom(t) && !t.IsAbstract))
            {
                object controller = resolver.GetService(type);
                Assert.IsType(type, controller);
                foreach (var p in type.GetProperties().Where(p => p.GetSetMethod() != null && p.PropertyType.Assembly == app
                    && p.PropertyType != type && (p.PropertyType.IsInterface || typeof(IHttpController).IsAssignableFrom(p.PropertyType))))
                    Assert.True(p.GetValue(controller) != null, type.Name + "." + p.Name + " is not wired");
            }
        }
    }
}
