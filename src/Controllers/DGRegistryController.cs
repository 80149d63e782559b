/*
 * Holds, as one part of the partial DGRegistryController, the public settable service properties
 * that its actions use for the project registry and its customer, EPC and product details, project
 * change logs, PG1-to-PG2 mapping, country and dictionary lookups, and email notices. None of the
 * properties has an initializer here, so each one is null until code outside this part assigns it.
 */
using EMSPR.IBLL;
using Newtonsoft.Json;
using System.Net.Http;
using System.Web.Http;
using EMSPR.IDAL;
using EMSPR.Model;

namespace SPR.WebAPI.Controllers
{
    public partial class DGRegistryController : BaseApiController
    {
        /// <summary>
        /// 项目Registry BLL
        /// </summary>
        public IProc_DG_Project_RegistryService ProcDgProjectRegistryService { get; set; }
        /// <summary>
        /// 客户信息 BLL
        /// </summary>
        public IProc_DG_Project_CPInfo_DTService CpInfoDtService { get; set; }
        /// <summary>
        /// EPC信息 BLL
        /// </summary>
        public IProc_DG_Project_EPCInfo_DTService EpcInfoDtService { get; set; }
        /// <summary>
        /// 半成品信息 BLL
        /// </summary>
        public IProc_DG_Project_PGInfo_DTService PgInfoDtService { get; set; }
        /// <summary>
        /// Service for the registry detail records, separate from the registry service above.
        /// </summary>
        public IProc_DG_Project_Registry_DTService InfoDtService { get; set; }
        /// <summary>
        /// Service for the project change log, separate from the two change log services typed IV_
        /// below.
        /// </summary>
        public IDG_Project_Change_LogService ProjectChangeLogService { get; set; }
        /// <summary>
        ///  DG立项状态
        /// </summary>
        public IV_DG_Change_LogService VDgChangeLogService { get; set; }
        /// <summary>
        /// DG立项产品变化
        /// </summary>
        public IV_DG_Product_Change_LogService VDgProductChangeLogService { get; set; }
        /// <summary>
        /// ePO立项成品pg1关联pg2
        /// </summary>
        public IDG_PG1_PG2_MappingService DgPg1Pg2MappingService { get; set; }
        /// <summary>
        /// Country lookup service, separate from the general dictionary service that follows.
        /// </summary>
        public Idic_countryService DicCountryService { get; set; }

        public IBase_DictionaryService DictionaryService { get; set; }
        /// <summary>
        /// 邮件
        /// </summary>
        public ICOM_EmailNoticeService EmailNoticeService { get; set; }
    }

}
