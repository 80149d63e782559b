/*
 * Holds the project-registry controller's service dependencies as public get/set auto-properties
 * on one part of a partial class, so every part of the class reaches them through the same
 * instance. None has an initializer, so each stays null until something assigns it, which must
 * happen before an action uses it.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using Newtonsoft.Json;
using System.Net.Http;
using System.Transactions;
using System.Web.Http;


namespace SPR.WebAPI.Controllers
{
    public partial class ProjectRegistryController : BaseApiController
    {
        public IProc_Project_RegistryService ProcProjectRegistryService { get; set; }
        /// <summary>
        /// ProjectChangeLog and VProjectChangeLog below have different interface types, so they
        /// cannot stand in for each other.
        /// </summary>
        public IProc_Project_Change_LogService ProjectChangeLog { get; set; }
        public IV_Project_Change_LogService VProjectChangeLog { get; set; }
        public IBase_End_UserService BaseEndUserService { get; set; }
        public IBase_Sold_ToService BaseSoldToService { get; set; }
        /// <summary>
        /// Its casing differs from the other properties, so any reference must use this exact
        /// spelling.
        /// </summary>
        public IBase_DI_Basic_InfoService BASE_DI_BASIC_INFOService { get; set; }
        public IBase_PAB_Basic_InfoService Base_PAB_Basic_InfoService { get; set; }
        public IBase_ProvinceService Base_ProvinceService { get; set; }
        public IBase_CityService Base_CityService { get; set; }
        public IBase_BranchService Base_BranchService { get; set; }
        public IV_Project_RegistryService VProjectRegistryService { get; set; }
        public ITASKSEND_TEMPService TasksendTempService { get; set; }
        public IV_Project_TaskService ProjectTaskService { get; set; }
        public IProc_Project_Registry_DTService ProjectRegistryDtService { get; set; }
        /// <summary>
        /// The registry is reached through four separate interfaces (this one, the DT one, the Proc
        /// one and VProjectRegistryService), and each needs its own assignment.
        /// </summary>
        public IProc_Project_Registry_TempService ProcProjectRegistryTempService { get; set; }
        public ICOM_EmailNoticeService EmailNoticeService { get; set; }
        public IBase_City_OMService CityOmService { get; set; }
        public IAuth_Internal_User_ProfileService AuthInternalUserProfileService { get; set; }
        public IBase_DictionaryService DictionaryService { get; set; }
        public IV_Base_City_Main_OfficeService VBaseCityMainOfficeService { get; set; }
    }
}
