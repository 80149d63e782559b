/*
 * Declares, in one part of a partial Web API controller, the public settable service properties
 * and two controller instances that other members of the class can draw on for order, offer,
 * agreement, branch and related data.
 */
using CsvHelper;
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spire.Xls;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;


namespace SPR.WebAPI.Controllers
{
    public partial class OrderController : BaseApiController
    {
        /// <summary>
        /// Each property has a public setter and no initializer, so it stays null until something
        /// assigns it; members must not use it before then.
        /// </summary>
        public IProc_OrderService OrderService { get; set; }
        public IProc_Order_DTService OrderDtService { get; set; }
        public IProc_CommentsService CommentsService { get; set; }
        public IBase_AgreementService BaseAgreementService { get; set; }
        public IBase_Agreement_DetailService BaseAgreementDetailService { get; set; }
        public IBase_Branch_CodeService BaseBranchCodeService { get; set; }
        public IBase_MLFBService BaseMlfbService { get; set; }
        public IBase_MLFB_MDService BaseMlfbMdService { get; set; }
        public IProc_OfferService OfferService { get; set; }
        public IProc_Offer_DTService OfferDtService { get; set; }
        public IBase_OEM_Business_ScopeService BaseOemBusinessScopeService { get; set; }
        /// <summary>
        /// This property and the one typed PabOrderController hold concrete controller classes
        /// rather than service interfaces.
        /// </summary>
        public OrderVCBController OrderVCBController { get; set; }
        public IBase_OEM_Biz_DetailService BaseOemBizDetailService { get; set; }
        public PabOrderController PabOrderController { get; set; }
        public IProc_Project_RegistryService ProcProjectRegistryService { get; set; }
    }
}
