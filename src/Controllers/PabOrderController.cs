/*
 * Declares the services this order API controller works through, each as a public property with a
 * getter and setter. None is given a value here, so each stays null until something outside this
 * class assigns it, and that has to happen before any code uses it.
 */
using System.Web.Http;
using System.Web.Http.Description;
using EMSPR.Model;
using EMSPR.IBLL;
using EMSPR.Common;
using Newtonsoft.Json;
using System.Data.SqlClient;

using System.Transactions;
using System.Data.Entity;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Data.Entity.Core.Objects;
using System.Data.Common;


namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// PabOrderController 的摘要说明。
    /// </summary>	
    public partial class PabOrderController : BaseApiController
    {
        #region 属性构造函数

        /// <summary>
        /// Order service, typed by IProc_Pab_OrderService. Like every property here it has no
        /// initializer.
        /// </summary>
        public IProc_Pab_OrderService PabOrderService { get; set; }

        /// <summary>
        /// Service typed by IProc_Pab_Order_DTService, declared beside PabOrderService as its own
        /// separate dependency.
        /// </summary>
        public IProc_Pab_Order_DTService PabOrderDtService { get; set; }

        /// <summary>
        /// 上传的附件
        /// </summary>
        public IWF_AttachmentService AttachmentService { get; set; }

        /// <summary>
        /// File manager service, a separate dependency from AttachmentService above.
        /// </summary>
        public IFS_FileManagerService FileManagerService { get; set; }

        /// <summary>
        /// Agreement service, typed by IBase_AgreementService.
        /// </summary>
        public IBase_AgreementService BaseAgreementService { get; set; }

        /// <summary>
        /// Dictionary service, typed by IBase_DictionaryService.
        /// </summary>
        public IBase_DictionaryService DictionaryService { get; set; }

        /// <summary>
        /// 产品变更日志
        /// </summary>
        public IProc_Pab_Product_Change_LogService PabProductChangeLogService { get; set; }

        /// <summary>
        /// 产品变更日志
        /// </summary>
        public IV_Pab_Product_Change_LogService VPabProductChangeLogService { get; set; }

        /// <summary>
        /// 发货收货
        /// </summary>
        public IProc_Pab_Ship_ReceiveService ProcPabShipReceiveService { get; set; }

        /// <summary>
        /// 批量订单
        /// </summary>
        public IProc_Pab_BathOrderService ProcPabBathOrderService { get; set; }

        /// <summary>
        /// 用户表
        /// </summary>
        public IV_User_InfoService V_UserService { get; set; }

        #endregion
    }
}
