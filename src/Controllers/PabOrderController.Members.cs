using EMSPR.IBLL;

namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController
    {
        /// <summary>
        /// The PAB orders (Proc_Pab_Order), for the queries the order lists count with.
        /// </summary>
        public IProc_Pab_OrderService _PabOrderInfoService { get; set; }
    }
}
