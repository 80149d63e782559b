/*
 * Serves HTTP endpoints that search, delete, save and fetch four kinds of mapping records:
 * City-OM, City-MainOffice, MainOffice-Region and a DG variant of MainOffice-Region. Each search
 * reads a view service, narrows it with optional substring filters taken from the request's
 * ItemParam, counts the matches, then returns one page ordered by ID together with the PageInfo it
 * was given. Deletes, saves and single-record fetches go through the matching table service
 * instead of the view. Every endpoint passes the inherited message, status and datenew members to
 * APIResult.ResponseJson and returns the string it builds; the endpoints set datenew and, on some
 * paths, message.
 */
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// 城市
    /// </summary>
    public class BaseCityController : BaseApiController
    {
        /// <summary>
        /// City-OM Service     
        /// </summary>               
        public EMSPR.IBLL.IBase_City_OMService BaseCityOMService { get; set; }

        /// <summary>
        /// City-MainOffice Service     
        /// </summary>               
        public EMSPR.IBLL.IBase_City_Main_OfficeService BaseCityMainOfficeService { get; set; }

        /// <summary>
        /// MainOffice-Region Service     
        /// </summary>               
        public EMSPR.IBLL.IBase_Main_Office_RegionService BaseMainOfficeRegionService { get; set; }

        /// <summary>
        /// MainOffice-Region DG Service     
        /// </summary>               
        public EMSPR.IBLL.IBase_Main_Office_Region_DGService BaseMainOfficeRegionDGService { get; set; }

        /// <summary>
        /// V_City-OM Service     
        /// </summary>               
        public EMSPR.IBLL.IV_Base_City_OMService VBaseCityOMService { get; set; }


        #region City-OM Manage
        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchBaseCityOMManagementList(dynamic obj)
        {
            // PageParam arrives as a JSON fragment inside the dynamic body, so it is turned back
            // into text and deserialized into PageInfo; its totalnum is filled in below and the
            // same object is sent back with the page.
            PageInfo pageInfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());

            // The query starts from the whole City-OM view; each filter below narrows it before
            // Count and ToList read it.
            var vwModlList = VBaseCityOMService.IQueryable();

            // Each filter value is read from ItemParam; a null or empty value leaves that column
            // unfiltered, so an ItemParam with all four values empty pages through every row of
            // the view.
            string cityCode = obj.ItemParam.City_Code;
            string org1 = obj.ItemParam.Org1;
            string org2 = obj.ItemParam.Org2;
            string om = obj.ItemParam.OM;
            if (!string.IsNullOrEmpty(cityCode))
            {
                // Substring match, not equality: a City_Code filter of "01" also keeps codes such
                // as "010" and "201".
                vwModlList = vwModlList.Where(u => u.City_Code.Contains(cityCode));
            }

            if (!string.IsNullOrEmpty(org1))
            {
                vwModlList = vwModlList.Where(u => u.Org1.Contains(org1));
            }

            if (!string.IsNullOrEmpty(org2))
            {
                vwModlList = vwModlList.Where(u => u.Org2.Contains(org2));
            }

            if (!string.IsNullOrEmpty(om))
            {
                vwModlList = vwModlList.Where(u => u.OM.Contains(om));
            }

            //分页
            pageInfo.totalnum = vwModlList.Count();
            // pageNum is 1-based: with pageSize 20 and pageNum 3 the query skips 20 * (3 - 1) = 40
            // rows and takes rows 41 to 60. Ordering by ID before Skip keeps the page boundaries
            // stable between requests, and totalnum was counted on the filtered query before
            // paging, so it is the full match count rather than the page size.
            var modelLs = vwModlList.OrderBy(u => u.ID).Skip(pageInfo.pageSize * (pageInfo.pageNum - 1)).Take(pageInfo.pageSize);
            // ToList runs the paged query here, so List in the response holds concrete rows rather
            // than a query.
            datenew = new { List = modelLs.ToList(), Page = pageInfo };

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Ids">以“,”相连字符串 </param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseCityOM_Del(string Ids)
        {
            // Ids must be integers joined by commas, such as "3,7,12", which gives 3, 7 and 12;
            // Convert.ToInt32 throws a FormatException on an empty or non-numeric piece, so "3,,7"
            // or "3,a" does not delete anything.
            IEnumerable<int> ls = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            // Every row whose ID appears in the list is removed through the table service, and the
            // int it returns is sent back as Record.
            int resultMessage = BaseCityOMService.Delete(u => ls.Contains(u.ID));

            // Only a negative result changes message; zero or a positive result leaves message as
            // it was before the call.
            if (resultMessage < 0)
            {
                message = Enum_Message.sys_DataBaseOpe_Error;
            }
            datenew = new
            {
                Record = resultMessage
            };

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="CityOM"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseCityOMSave([FromBody] Base_City_OM CityOM)
        {
            // The signed-in user is read first because both the insert and the update branch stamp
            // its ID into the audit fields.
            Auth_User currentUserInfo = this.currentUserInfo.GetAuthUser();

            int result = 0;
            // A missing body leaves CityOM null, which skips all database work and reports
            // mes_Data_Empty.
            if (CityOM != null)
            {
                //判断记录是否已经存在　
                var entity = BaseCityOMService.FindEntityByNoTracking(u => u.Org1 == CityOM.Org1 && u.Org2 == CityOM.Org2 && u.City_Code == CityOM.City_Code && u.OM == CityOM.OM && u.ID != CityOM.ID);
                // A row counts as a duplicate when Org1, Org2, City_Code and OM all match and its
                // ID differs. Excluding the incoming ID lets an unchanged record be saved over
                // itself, while for a new record (ID 0) any existing row with the same four values
                // blocks the insert. A duplicate returns at once with an empty Record and nothing
                // is written.
                if (entity != null)
                {
                    message = Enum_Message.sys_DataRepeat_Error;
                    datenew = new
                    {
                        Record = ""
                    };

                    return APIResult.ResponseJson(true, message, status, datenew);
                }

                #region" 预处理 "

                // ID 0 marks a new record: it is inserted with the creation and update stamps both
                // set to now and to the current user. Any other ID is treated as an update of the
                // row with that ID.
                if (CityOM.ID == 0)
                {
                    CityOM.Create_On = DateTime.Now;
                    CityOM.Create_By = currentUserInfo.ID;
                    CityOM.Update_On = DateTime.Now;
                    CityOM.Update_By = currentUserInfo.ID;

                    result = BaseCityOMService.Insert(CityOM);
                }
                else
                {
                    //先更新　
                    if (CityOM.Create_On == DateTime.MinValue)
                    {
                        // A Create_On equal to DateTime.MinValue, the default of an unset
                        // DateTime, is replaced with now so that minimum date is not stored.
                        // Create_By is not touched here, so it stays as the body sent it.
                        CityOM.Create_On = DateTime.Now;
                    }
                    // The update stamps are refreshed on every update, whatever values the body
                    // carried.
                    CityOM.Update_On = DateTime.Now;
                    CityOM.Update_By = currentUserInfo.ID;

                    result = BaseCityOMService.Update(CityOM);
                }
                #endregion

                // Insert and Update report success as a positive int; zero and negative values
                // both become mes_dataOperate_false.
                if (result > 0)
                {
                    message = Enum_Message.mes_dataOperate_true;
                }
                else
                {
                    message = Enum_Message.mes_dataOperate_false;
                }
            }
            else
            {
                message = Enum_Message.mes_Data_Empty;
            }

            // This method assigns datenew only on the duplicate path, which has already returned,
            // so the insert, update and empty-body paths do not set Record here.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取信息
        /// </summary>
        [HttpGet]
        public string Get_BaseCityOM_Info(int ID)
        {
            // Filtering by ID and calling ToList gives a list, which is empty rather than null
            // when no row has that ID.
            var modelLs = BaseCityOMService.IQueryable(u => u.ID == ID);

            datenew = new
            {
                Record = modelLs.ToList()
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #endregion

        /// <summary>
        /// V_CityMainOffice Service     
        /// </summary>               
        public EMSPR.IBLL.IV_Base_City_Main_OfficeService VBaseCityMainOfficeService { get; set; }


        #region City-MainOffice Manage
        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchBaseCMManagementList(dynamic obj)
        {
            // Same paging and filtering as the City-OM search, but over the City-MainOffice view
            // and with Main_Office_ID in place of OM.
            PageInfo pageInfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());

            var vwModlList = VBaseCityMainOfficeService.IQueryable();

            string cityCode = obj.ItemParam.City_Code;
            string org1 = obj.ItemParam.Org1;
            string org2 = obj.ItemParam.Org2;
            string mainOfficeID = obj.ItemParam.Main_Office_ID;
            if (!string.IsNullOrEmpty(cityCode))
            {
                vwModlList = vwModlList.Where(u => u.City_Code.Contains(cityCode));
            }

            if (!string.IsNullOrEmpty(org1))
            {
                vwModlList = vwModlList.Where(u => u.Org1.Contains(org1));
            }

            if (!string.IsNullOrEmpty(org2))
            {
                vwModlList = vwModlList.Where(u => u.Org2.Contains(org2));
            }

            if (!string.IsNullOrEmpty(mainOfficeID))
            {
                // Main_Office_ID is matched as a substring, the same way as the other text
                // filters, so a value of "1" also keeps "10" and "21".
                vwModlList = vwModlList.Where(u => u.Main_Office_ID.Contains(mainOfficeID));
            }

            //分页
            pageInfo.totalnum = vwModlList.Count();
            // Same 1-based paging: pageSize 10 and pageNum 1 skip 0 rows and return the first 10
            // rows by ID.
            var modelLs = vwModlList.OrderBy(u => u.ID).Skip(pageInfo.pageSize * (pageInfo.pageNum - 1)).Take(pageInfo.pageSize);
            datenew = new { List = modelLs.ToList(), Page = pageInfo };

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Ids">以“,”相连字符串 </param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseCM_Del(string Ids)
        {
            // Same comma-separated integer format as Post_BaseCityOM_Del; here the rows are
            // removed through the City-MainOffice table service.
            IEnumerable<int> ls = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            int resultMessage = BaseCityMainOfficeService.Delete(u => ls.Contains(u.ID));

            if (resultMessage < 0)
            {
                message = Enum_Message.sys_DataBaseOpe_Error;
            }
            datenew = new
            {
                Record = resultMessage
            };

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="CityMainOffice"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseCMSave([FromBody] Base_City_Main_Office CityMainOffice)
        {
            Auth_User currentUserInfo = this.currentUserInfo.GetAuthUser();

            int result = 0;
            if (CityMainOffice != null)
            {
                //判断记录是否已经存在　
                var entity = BaseCityMainOfficeService.FindEntityByNoTracking(u => u.City_Code == CityMainOffice.City_Code && u.Main_Office_ID == CityMainOffice.Main_Office_ID && u.ID != CityMainOffice.ID && u.Org2==CityMainOffice.Org2);
                // The duplicate key here is City_Code, Main_Office_ID and Org2, excluding the
                // record's own ID. Org1 is not compared, so two records that differ only in Org1
                // are still rejected as duplicates.
                if (entity != null)
                {
                    message = Enum_Message.sys_DataRepeat_Error;
                    datenew = new
                    {
                        Record = ""
                    };

                    return APIResult.ResponseJson(true, message, status, datenew);
                }

                #region" 预处理 "

                // Same split on ID 0 between insert and update, and the same audit stamping, as
                // the City-OM save.
                if (CityMainOffice.ID == 0)
                {
                    CityMainOffice.Create_On = DateTime.Now;
                    CityMainOffice.Create_By = currentUserInfo.ID;
                    CityMainOffice.Update_On = DateTime.Now;
                    CityMainOffice.Update_By = currentUserInfo.ID;

                    result = BaseCityMainOfficeService.Insert(CityMainOffice);
                }
                else
                {
                    //先更新　
                    if (CityMainOffice.Create_On == DateTime.MinValue)
                    {
                        CityMainOffice.Create_On = DateTime.Now;
                    }
                    CityMainOffice.Update_On = DateTime.Now;
                    CityMainOffice.Update_By = currentUserInfo.ID;

                    result = BaseCityMainOfficeService.Update(CityMainOffice);
                }
                #endregion

                // A positive result from Insert or Update is the only outcome reported as success.
                if (result > 0)
                {
                    message = Enum_Message.mes_dataOperate_true;
                }
                else
                {
                    message = Enum_Message.mes_dataOperate_false;
                }
            }
            else
            {
                message = Enum_Message.mes_Data_Empty;
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取信息
        /// </summary>
        [HttpGet]
        public string Get_BaseCM_Info(int ID)
        {
            // Reads the table service, not the view, so the record comes back in the table's shape
            // rather than the view's.
            var modelLs = BaseCityMainOfficeService.IQueryable(u => u.ID == ID);

            datenew = new
            {
                Record = modelLs.ToList()
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #endregion

        /// <summary>
        /// V_MainOfficeRegion Service     
        /// </summary>               
        public EMSPR.IBLL.IV_Base_Main_Office_RegionService VBaseMainOfficeRegionService { get; set; }

        #region MainOffice-Region Manage
        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchBaseMRManagementList(dynamic obj)
        {
            // Same paging as the searches above, over the MainOffice-Region view, with Region_ID,
            // Org1, Org2 and Main_Office_ID as optional filters.
            PageInfo pageInfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());

            var vwModlList = VBaseMainOfficeRegionService.IQueryable();

            string regionID = obj.ItemParam.Region_ID;
            string org1 = obj.ItemParam.Org1;
            string org2 = obj.ItemParam.Org2;
            string mainOfficeID = obj.ItemParam.Main_Office_ID;
            if (!string.IsNullOrEmpty(regionID))
            {
                // Region_ID is a substring match here, unlike the exact match used for
                // comma-separated lists in Get_MainOfficeByRegionID.
                vwModlList = vwModlList.Where(u => u.Region_ID.Contains(regionID));
            }

            if (!string.IsNullOrEmpty(org1))
            {
                vwModlList = vwModlList.Where(u => u.Org1.Contains(org1));
            }

            if (!string.IsNullOrEmpty(org2))
            {
                vwModlList = vwModlList.Where(u => u.Org2.Contains(org2));
            }

            if (!string.IsNullOrEmpty(mainOfficeID))
            {
                vwModlList = vwModlList.Where(u => u.Main_Office_ID.Contains(mainOfficeID));
            }

            //分页
            pageInfo.totalnum = vwModlList.Count();
            // With pageSize 15 and pageNum 2 the query skips 15 rows and returns rows 16 to 30 by
            // ID.
            var modelLs = vwModlList.OrderBy(u => u.ID).Skip(pageInfo.pageSize * (pageInfo.pageNum - 1)).Take(pageInfo.pageSize);
            datenew = new { List = modelLs.ToList(), Page = pageInfo };

            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion

        /// <summary>
        /// V_MainOfficeRegion DG Service     
        /// </summary>               
        public EMSPR.IBLL.IV_Base_Main_Office_Region_DGService VBaseMainOfficeRegionDGService { get; set; }


        #region MainOffice-Region Manage
        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchBaseMRManagementListDG(dynamic obj)
        {
            // Identical in shape to Post_SearchBaseMRManagementList but reads the DG view, so both
            // views can be searched with the same ItemParam fields.
            PageInfo pageInfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());

            var vwModlList = VBaseMainOfficeRegionDGService.IQueryable();

            string regionID = obj.ItemParam.Region_ID;
            string org1 = obj.ItemParam.Org1;
            string org2 = obj.ItemParam.Org2;
            string mainOfficeID = obj.ItemParam.Main_Office_ID;
            if (!string.IsNullOrEmpty(regionID))
            {
                vwModlList = vwModlList.Where(u => u.Region_ID.Contains(regionID));
            }

            if (!string.IsNullOrEmpty(org1))
            {
                vwModlList = vwModlList.Where(u => u.Org1.Contains(org1));
            }

            if (!string.IsNullOrEmpty(org2))
            {
                vwModlList = vwModlList.Where(u => u.Org2.Contains(org2));
            }

            if (!string.IsNullOrEmpty(mainOfficeID))
            {
                vwModlList = vwModlList.Where(u => u.Main_Office_ID.Contains(mainOfficeID));
            }

            //分页
            pageInfo.totalnum = vwModlList.Count();
            // totalnum counts the filtered DG rows before Skip and Take, so it is the full match
            // count.
            var modelLs = vwModlList.OrderBy(u => u.ID).Skip(pageInfo.pageSize * (pageInfo.pageNum - 1)).Take(pageInfo.pageSize);
            datenew = new { List = modelLs.ToList(), Page = pageInfo };

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取Region下的MainOffice
        /// </summary>
        [HttpGet]
        public string Get_MainOfficeByRegionID(string Region_ID)
        {
            // Reads the DG view; a null or empty Region_ID applies no filter, so every row of that
            // view is returned.
            var modelLs = VBaseMainOfficeRegionDGService.IQueryable();

            if (!string.IsNullOrEmpty(Region_ID))
            {
                // With a comma, the parameter is split into a list of IDs, and only rows whose
                // Region_ID equals one of them are kept. For example, "R1,R2" keeps the rows
                // whose Region_ID is R1 or R2. Without a comma, rows whose Region_ID
                // contains the parameter are kept.
                if (Region_ID.Contains(","))
                {
                    // Pieces are trimmed and empty ones dropped, so " R1, ,R2," gives R1 and R2,
                    // and those IDs must then match Region_ID exactly.
                    List<string> regionIds = Region_ID.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
                    modelLs = modelLs.Where(u => regionIds.Contains(u.Region_ID));
                }
                else
                {
                    modelLs = modelLs.Where(u =>u.Region_ID.Contains(Region_ID));
                }
            }

            // Unlike the other reads, the query goes into Record without ToList, and with no
            // paging or ordering.
            datenew = new
            {
                Record = modelLs
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Ids">以“,”相连字符串 </param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseMR_Del(string Ids)
        {
            // Removes rows through the non-DG MainOffice-Region table service; Post_BaseMR_DelDG
            // does the same against the DG table, so an ID list taken from one search must go to
            // the delete endpoint that matches it.
            IEnumerable<int> ls = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            int resultMessage = BaseMainOfficeRegionService.Delete(u => ls.Contains(u.ID));

            if (resultMessage < 0)
            {
                message = Enum_Message.sys_DataBaseOpe_Error;
            }
            datenew = new
            {
                Record = resultMessage
            };

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Ids">以“,”相连字符串 </param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseMR_DelDG(string Ids)
        {
            // Same comma-separated integer format as the other deletes, but the rows are removed
            // through the DG table service.
            IEnumerable<int> ls = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            int resultMessage = BaseMainOfficeRegionDGService.Delete(u => ls.Contains(u.ID));

            if (resultMessage < 0)
            {
                message = Enum_Message.sys_DataBaseOpe_Error;
            }
            datenew = new
            {
                Record = resultMessage
            };

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="MainOfficeRegion"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseMRSave([FromBody] Base_Main_Office_Region MainOfficeRegion)
        {
            Auth_User currentUserInfo = this.currentUserInfo.GetAuthUser();

            int result = 0;
            if (MainOfficeRegion != null)
            {
                //判断记录是否已经存在　
                var entity = BaseMainOfficeRegionService.FindEntityByNoTracking(u => u.Main_Office_ID == MainOfficeRegion.Main_Office_ID && u.Region_ID == MainOfficeRegion.Region_ID && u.ID != MainOfficeRegion.ID && u.Org2 == MainOfficeRegion.Org2);
                // The duplicate key for MainOffice-Region is Main_Office_ID, Region_ID and Org2,
                // excluding the record's own ID; a match returns at once with an empty Record.
                if (entity != null)
                {
                    message = Enum_Message.sys_DataRepeat_Error;
                    datenew = new
                    {
                        Record = ""
                    };

                    return APIResult.ResponseJson(true, message, status, datenew);
                }

                #region" 预处理 "

                // ID 0 inserts with both pairs of audit stamps; any other ID updates that row.
                if (MainOfficeRegion.ID == 0)
                {
                    MainOfficeRegion.Create_On = DateTime.Now;
                    MainOfficeRegion.Create_By = currentUserInfo.ID;
                    MainOfficeRegion.Update_On = DateTime.Now;
                    MainOfficeRegion.Update_By = currentUserInfo.ID;

                    result = BaseMainOfficeRegionService.Insert(MainOfficeRegion);
                }
                else
                {
                    //先更新　
                    if (MainOfficeRegion.Create_On == DateTime.MinValue)
                    {
                        // A Create_On left at DateTime.MinValue is set to now before the update.
                        MainOfficeRegion.Create_On = DateTime.Now;
                    }
                    MainOfficeRegion.Update_On = DateTime.Now;
                    MainOfficeRegion.Update_By = currentUserInfo.ID;

                    result = BaseMainOfficeRegionService.Update(MainOfficeRegion);
                }
                #endregion

                if (result > 0)
                {
                    message = Enum_Message.mes_dataOperate_true;
                }
                else
                {
                    message = Enum_Message.mes_dataOperate_false;
                }
            }
            else
            {
                message = Enum_Message.mes_Data_Empty;
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="MainOfficeRegion"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseMRSaveDG([FromBody] Base_Main_Office_Region_DG MainOfficeRegion)
        {
            Auth_User currentUserInfo = this.currentUserInfo.GetAuthUser();

            int result = 0;
            if (MainOfficeRegion != null)
            {
                //判断记录是否已经存在　
                var entity = BaseMainOfficeRegionDGService.FindEntityByNoTracking(u => u.Main_Office_ID == MainOfficeRegion.Main_Office_ID && u.Region_ID == MainOfficeRegion.Region_ID && u.ID != MainOfficeRegion.ID);
                // The DG duplicate check compares only Main_Office_ID and Region_ID, so, unlike
                // Post_BaseMRSave, two DG records with the same pair but a different Org2 count as
                // duplicates.
                if (entity != null)
                {
                    message = Enum_Message.sys_DataRepeat_Error;
                    datenew = new
                    {
                        Record = ""
                    };

                    return APIResult.ResponseJson(true, message, status, datenew);
                }

                #region" 预处理 "

                // Same insert/update split on ID 0 as the other saves, writing through the DG
                // table service.
                if (MainOfficeRegion.ID == 0)
                {
                    MainOfficeRegion.Create_On = DateTime.Now;
                    MainOfficeRegion.Create_By = currentUserInfo.ID;
                    MainOfficeRegion.Update_On = DateTime.Now;
                    MainOfficeRegion.Update_By = currentUserInfo.ID;

                    result = BaseMainOfficeRegionDGService.Insert(MainOfficeRegion);
                }
                else
                {
                    //先更新　
                    if (MainOfficeRegion.Create_On == DateTime.MinValue)
                    {
                        MainOfficeRegion.Create_On = DateTime.Now;
                    }
                    MainOfficeRegion.Update_On = DateTime.Now;
                    MainOfficeRegion.Update_By = currentUserInfo.ID;

                    result = BaseMainOfficeRegionDGService.Update(MainOfficeRegion);
                }
                #endregion

                // A positive result from the DG Insert or Update is the only outcome reported as
                // success.
                if (result > 0)
                {
                    message = Enum_Message.mes_dataOperate_true;
                }
                else
                {
                    message = Enum_Message.mes_dataOperate_false;
                }
            }
            else
            {
                message = Enum_Message.mes_Data_Empty;
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取信息
        /// </summary>
        [HttpGet]
        public string Get_BaseMR_Info(int ID)
        {
            // Reads the non-DG table by ID; an ID that exists only in the DG table gives an empty
            // list here.
            var modelLs = BaseMainOfficeRegionService.IQueryable(u => u.ID == ID);

            datenew = new
            {
                Record = modelLs.ToList()
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取信息
        /// </summary>
        [HttpGet]
        public string Get_BaseMR_InfoDG(int ID)
        {
            // Reads the DG table by ID, giving an empty list when no DG row has that ID.
            var modelLs = BaseMainOfficeRegionDGService.IQueryable(u => u.ID == ID);

            datenew = new
            {
                Record = modelLs.ToList()
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion



    }
}
