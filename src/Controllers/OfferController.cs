/*
 * Holds the offer controller's business-logic services as public settable properties, one for each
 * interface type declared here, all from the EMSPR.IBLL namespace. None has an initializer, so
 * each stays null until something outside the class assigns it, and any use before then throws a
 * null reference exception.
 */
using EMSPR.IBLL;
using SPR.WebAPI;
using System.Web;
using System.Web.Mvc;

namespace SPR.WebAPI.Controllers {

    public partial class OfferController : BaseApiController {
        /// <summary>
        /// Nothing in this class sets this property or the ones below, so their values must come
        /// through the public setters.
        /// </summary>
        public IProc_OfferService OfferService { get; set; }

        public IProc_Offer_DTService OfferDtService { get; set; }

        public IProc_Project_Change_LogService ProjectChangeLog { get; set; }

        public IProc_CommentsService CommentsService { get; set; }

        public IProc_Offer_WinService OfferWinService { get; set; }

        public IBase_Sold_To_Ship_To_MappingService ShipToMappingService { get; set; }

        public IV_ShipTOInfoService VShipToInfoService { get; set; }

        public IBase_OEM_Business_ScopeService BaseOemBusinessScopeService { get; set; }

        public IBase_Branch_CodeService BaseBranchCodeService { get; set; }

        public IBase_MLFBService BaseMlfbService { get; set; }

        public IBase_MLFB_MDService BaseMlfbMDService { get; set; }

        public IBase_SGA_Quota_RecordService BaseSGAQuotaRecordService { get; set; }

        public IBase_Gross_MarginService BaseGrossMarginService { get; set; }

        public IBase_Sys_ParameterService BaseSysParameterService { get; set; }

        public IBase_OEM_Biz_DetailService BaseOemBizDetailService { get; set; }
    }
}
