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

namespace Spring.Context { class _P {} }
namespace Spring.Context.Support { class _P {} }

