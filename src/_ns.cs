namespace SPR.WebAPI.Code { class _P {} }
namespace SPR.WebAPI.Common { class _P {} }
namespace SPR.WebAPI.Filters { class _P {} }
namespace SPR.WebAPI.Models.Filter { class _P {} }
namespace SPR.WebAPI.RefClass { class _P {} }
namespace EMSPR.BLLFactory { class _P {} }
namespace EMSPR.Common.Expand { class _P {} }
namespace EMSPR.Common.Http { class _P {} }
namespace EMSPR.Common.OrderBy { class _P {} }
namespace EMSPR.Common.Orc { class _P {} }
namespace EMSPR.Share.Code { class _P {} }

namespace Swashbuckle.Swagger.Annotations { class _P {} }
namespace Swashbuckle.Application { class _P {} }
namespace Spring.Context { class _P {} }
namespace Spring.Context.Support { class _P {} }

namespace System.Web.Optimization { class _P {} }
namespace Spring.Web.Mvc { public class SpringMvcApplication : System.Web.HttpApplication { public virtual void Init() {} } }
namespace Swashbuckle.Swagger { public interface IOperationFilter {} public class Operation { public System.Collections.Generic.List<Parameter> parameters; } public class SchemaRegistry {} public class Parameter { public string name, @in, description, type; public bool required; } }
