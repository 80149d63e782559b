// Stands in for Spring.NET (Spring.Web.Mvc.SpringMvcApplication and the namespaces the code names):
// controllers are made by a Web API dependency resolver that fills every public settable property
// whose type a class of the application implements (autowire by type).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;

namespace Spring.Web.Mvc
{
    public class SpringMvcApplication : HttpApplication
    {
        // Init stays HttpApplication's (the application overrides it and calls base.Init()).
        static SpringMvcApplication()
        {
            GlobalConfiguration.Configuration.DependencyResolver = new AutowireResolver();
        }
    }

    public class AutowireResolver : IDependencyResolver
    {
        static readonly ConcurrentDictionary<Type, Type> implementations = new ConcurrentDictionary<Type, Type>();

        public object GetService(Type type)
        {
            return IsController(type) && !type.IsAbstract ? Create(type) : null;
        }

        public IEnumerable<object> GetServices(Type type)
        {
            return Enumerable.Empty<object>();
        }

        public IDependencyScope BeginScope()
        {
            return this;
        }

        public void Dispose()
        {
        }

        static bool IsController(Type type)
        {
            return typeof(IHttpController).IsAssignableFrom(type);
        }

        // Makes the object and wires its properties; a controller held as a property is wired the
        // same way, once per chain (a controller that holds its own type gets no copy of itself).
        static object Create(Type type, HashSet<Type> making = null)
        {
            making = making ?? new HashSet<Type>();
            making.Add(type);
            object obj = Activator.CreateInstance(type);
            foreach (var p in type.GetProperties())
            {
                // Only the application's own types are wired, not strings or Web API's members.
                if (p.GetSetMethod() == null || p.GetIndexParameters().Length > 0
                    || p.PropertyType.Assembly != type.Assembly)
                    continue;
                if (IsController(p.PropertyType))
                {
                    if (!p.PropertyType.IsAbstract && !making.Contains(p.PropertyType))
                        p.SetValue(obj, Create(p.PropertyType, new HashSet<Type>(making)));
                    continue;
                }
                Type impl = implementations.GetOrAdd(p.PropertyType, FindImplementation);
                if (impl != null)
                    p.SetValue(obj, Activator.CreateInstance(impl));
            }
            return obj;
        }

        static Type FindImplementation(Type type)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && (a == type.Assembly
                    || a.GetReferencedAssemblies().Any(n => n.FullName == type.Assembly.FullName)))
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                    && type.IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
        }
    }
}

// Namespaces that the code names in using lines.
namespace Spring.Context { internal static class Placeholder { } }
namespace Spring.Context.Support { internal static class Placeholder { } }
namespace Spring.Transaction.Interceptor { internal static class Placeholder { } }
