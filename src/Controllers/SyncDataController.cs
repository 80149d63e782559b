/*
 * Runs one named base-data synchronization and reports its outcome as a JSON message.
 * Get_Synchronize maps the requested type to a stored procedure name. It passes that name, the
 * caller's user ID and the optional org filters to a single database routine, then reads the
 * routine's output status to choose the message. An unknown type returns an error message before
 * any database call is made.
 */
using System;
using System.Web;
using System.Web.Mvc;
using EMSPR.Model;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;
using EMSPR.Common;
using EMSPR.DALFactory;
using System.Data.Objects;

namespace SPR.WebAPI.Controllers
{
    public class SyncDataController : BaseApiController
    {
        #region Get Methods
        [HttpGet]
        public string Get_Synchronize(string syncType, string org1 = "", string org2 = "")
        {
            var userInfo = currentUserInfo.GetUserInfo();

            // These output parameters are filled by Sync_Base_Data. They are read after the
            // context is disposed, which works because the call has already completed by then.
            ObjectParameter syncStatus = new ObjectParameter("syncStatus", typeof(int));
            ObjectParameter syncCount = new ObjectParameter("syncFinishedCount", typeof(int));
            int syncState = 1;

            string proc = "";  //Sync procedure
            DateTime testtime = DateTime.Now;
            LogHelper.WriteLog(testtime.ToString() + ":Start sync " + syncType);
            // Matching is case-insensitive, so "MLFB" and "mlfb" both select Sync_Base_MLFB; a
            // null syncType throws here before any mapping.
            switch (syncType.ToLower())
            {
                case "mlfb":
                    proc = "Sync_Base_MLFB";
                    break;
                case "di":
                    proc = "Sync_Base_DI_Basic_Info";
                    break;
                case "pab":
                    proc = "Sync_Base_PAB_Basic_Info";
                    break;
                case "oem":
                    proc = "Sync_Base_OEM_List";
                    break;
                case "region":
                    proc = "Sync_Base_Region_Code";
                    break;
                case "branch":
                    proc = "Sync_Base_Branch_Code";
                    break;
                case "pab_dis": 
                    proc = "Sync_Proc_Pab_Distributor";
                    break;
            }
            // No case matched, so proc is still empty and the request ends with a type error
            // without touching the database.
            if (proc == "")
            {
                message = Enum_Message.Synchronization_Type_Error;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            using (var db = new EMSPREntities())
            {
                // The user ID is passed as a string, and syncState is always 1 at this point.
                db.Sync_Base_Data(proc, userInfo.ID.ToString(), syncType, syncState, org1, org2, syncStatus, syncCount);
            }
            testtime = DateTime.Now;
            LogHelper.WriteLog(testtime.ToString() + ":End sync " + syncType);
            // Status 1 maps to success, -1 to failure and 0 to Data_Queried_Successful; any other
            // value leaves message as it was before this call.
            int _syncStatus = Convert.ToInt32(syncStatus.Value);
            if (_syncStatus == 1)
            {
                message = Enum_Message.Synchronization_Successful;
            }
            else if (_syncStatus == -1)
            {
                message = Enum_Message.Synchronization_Failed;
            }
            else if (_syncStatus == 0)
            {
                message = Enum_Message.Data_Queried_Successful;
            }
            int? _syncCount = Convert.ToInt32(syncCount.Value);
            return APIResult.ResponseJson(true, message, status, null);
        }
        #endregion
    }
}
