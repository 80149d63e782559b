/*
 * Serves Web API actions that maintain workflow definitions and feed the lookup lists around them:
 * predefined nodes, sold-to parties, branches, VBEZ records and the PG0–PG5 product-group
 * hierarchy. Every action puts an anonymous payload in datenew and returns it through
 * APIResult.ResponseJson with the current message and status. Search, delete, load and save all go
 * through the definition service. Save runs three checks in order before it writes: a null body, a
 * name used by another definition, and a raw SQL query for another valid definition with the same
 * conditions. The PG child actions narrow the hierarchy one level at a time from comma-separated
 * selections, and "All" drops a level from the filter.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;
using System.Web.Http;
using SPR.WebAPI.Models;

namespace SPR.WebAPI.Controllers
{
    public class WorkFlowController : BaseApiController
    {
        #region 声明变量
        /// <summary>
        /// These services are settable properties, and each action expects the service it uses to
        /// be assigned before it runs.
        /// </summary>
        public IWF_DefinitionService WfDefinitionService { get; set; }
        public IWF_Definition_HistService WfDefinitionHistService { get; set; }
        public IWF_Predefined_NodesService WfPredefinedNodesService { get; set; }
        public IBase_MLFB_MDService MlfbMdService { get; set; }
        public IBase_BranchService BarBranchService { get; set; }
        public IBase_Sold_ToService SoldToService { get; set; }
        public IBase_VBEZService VbezService { get; set; }

        #endregion

        #region 工作流相关方法
        [HttpPost]
        public string Post_SearchWorkFlowList(dynamic obj)
        {
            WF_Definition wfinfo = JsonConvert.DeserializeObject<WF_Definition>(obj.ItemParam.ToString());
            PageInfo pageinfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());

            string org1 = obj.ItemParam.Org1;
            string org2 = obj.ItemParam.Org2;
            // The Is_valid filter is always applied. Each non-empty text field after it adds a
            // substring (Contains) condition, and all conditions are combined with AND.
            IQueryable<WF_Definition> queryresult = WfDefinitionService.IQueryable(u => u.Is_valid == wfinfo.Is_valid);
            if (!string.IsNullOrEmpty(wfinfo.WF_Definition_Name))
            {
                queryresult = queryresult.Where(u => u.WF_Definition_Name.Contains(wfinfo.WF_Definition_Name));
            }
            if (!string.IsNullOrEmpty(wfinfo.SPR_Type))
            {
                queryresult = queryresult.Where(u => u.SPR_Type.Contains(wfinfo.SPR_Type));
            }

            if (!string.IsNullOrEmpty(wfinfo.Office))
            {
                queryresult = queryresult.Where(u => u.Office.Contains(wfinfo.Office));
            }
            if (!string.IsNullOrEmpty(wfinfo.Branch))
            {
                queryresult = queryresult.Where(u => u.Branch.Contains(wfinfo.Branch));
            }
            if (!string.IsNullOrEmpty(wfinfo.Region))
            {
                queryresult = queryresult.Where(u => u.Region.Contains(wfinfo.Region));
            }
            if (!string.IsNullOrEmpty(wfinfo.Special_Agreement_NO))
            {
                queryresult = queryresult.Where(u => u.Special_Agreement_NO.Contains(wfinfo.Special_Agreement_NO));
            }
            if (!string.IsNullOrEmpty(wfinfo.Project_Type))
            {
                queryresult = queryresult.Where(u => u.Project_Type.Contains(wfinfo.Project_Type));
            }

            if (!string.IsNullOrEmpty(wfinfo.OEM_Type))
            {
                queryresult = queryresult.Where(u => u.OEM_Type.Contains(wfinfo.OEM_Type));
            }

            // Organisation filtering applies only when the user has a positive ID and both lists
            // are non-empty. Matching is exact per entry: Org1 "A,B" with Org2 "X" keeps rows
            // whose Org1 is A or B and whose Org2 is X.
            if (currentUserInfo.GetAuthUser().ID > 0 && !string.IsNullOrEmpty(org1) && !string.IsNullOrEmpty(org2))
            {
                string[] org1List = org1.Split(',');
                string[] org2LIst = org2.Split(',');
                queryresult = queryresult.Where(u => org2LIst.Contains(u.Org2) && org1List.Contains(u.Org1));
            }

            // The count is taken before paging, so totalnum is the full number of matches rather
            // than the size of the page.
            pageinfo.totalnum = queryresult.Count();
            // Ordering by ID keeps pages stable between calls. pageNum is 1-based: with pageSize
            // 20 and pageNum 3 the query skips 40 rows and takes 20.
            var lists = queryresult.OrderBy(u => u.WF_Definition_ID).Skip(pageinfo.pageSize * (pageinfo.pageNum - 1)).Take(pageinfo.pageSize);
            datenew = new
            {
                obj = lists.ToList(),
                objParam = pageinfo
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }


        [HttpGet]
        public string Get_Workflow_Delete(string Ids)
        {
            // Ids is a comma-separated list of integers. An empty or non-numeric entry, such as
            // the middle of "1,,2", makes Convert.ToInt32 throw a FormatException. The projection
            // is lazy, so it is evaluated inside Delete.
            var queryids = from u in Ids.Split(',').ToList() select Convert.ToInt32(u);
            var rowsEffected = WfDefinitionService.Delete(u => queryids.Contains(u.WF_Definition_ID));
            // Only a negative result switches to the failure message. Zero rows deleted keeps the
            // current message, and the raw count is returned either way.
            if (rowsEffected < 0)
            {
                message = Enum_Message.batchdelete_msg_2;
            }
            datenew = new
            {
                obj = rowsEffected
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpGet]
        public string Get_ValidWFNodeList(string WF_Category)
        {
            // Only valid nodes of the requested category are returned, ordered by Sort. name_cn
            // and name_en both hold the same Node_Name with trailing whitespace removed.
            var list = (WfPredefinedNodesService.IQueryable(u => u.WF_Category == WF_Category && u.Is_Valid).OrderBy(u => u.Sort)).Select(u => new { code = u.Node_ID, name_cn = u.Node_Name.TrimEnd(), name_en = u.Node_Name.TrimEnd() });
            datenew = new
            {
                obj = list.ToList()
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpGet]
        public string Get_WorkFlow_Config(int WF_Definition_ID)
        {
            // The definition is read without change tracking, and obj carries whatever this lookup
            // returns for the ID.
            var queryresult = WfDefinitionService.FindEntityByNoTracking(u => u.WF_Definition_ID == WF_Definition_ID);
            datenew = new
            {
                obj = queryresult
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpPost]
        public string Post_Save_WorkFlow([FromBody]WF_Definition wfDefinition)
        {
            Auth_User authuser = currentUserInfo.GetAuthUser();
            int savedStatus = 0;
            if (wfDefinition != null)
            {

                // A definition already holding this name blocks the save only when its ID differs.
                // Saving an existing definition under its own name passes, while a clash returns
                // batchinsert_msg_4 with the name in worksheetassnum.
                var querywf = WfDefinitionService.FindEntityByNoTracking(u => u.WF_Definition_Name == wfDefinition.WF_Definition_Name);
                if (querywf != null)
                {
                    if (wfDefinition.WF_Definition_ID != querywf.WF_Definition_ID)
                    {
                        message = Enum_Message.batchinsert_msg_4;
                        datenew = new
                        {
                            worksheetassnum = wfDefinition.WF_Definition_Name
                        };
                        return APIResult.ResponseJson(true, message, status, datenew);
                    }
                }

                StringBuilder sbwhere = new StringBuilder();

                // The base query looks for other valid definitions of the same WF_Type. Single
                // quotes in the type are doubled so the value stays inside its SQL literal.
                sbwhere.Append(" select * from [WF_Definition] where 1=1 and Is_valid=1 and WF_Definition_ID !=" + wfDefinition.WF_Definition_ID + " and WF_Type='" + wfDefinition.WF_Type.ToString().Replace("'", "''") + "' ");

                // All public properties are walked by reflection, but only the twenty names listed
                // add a condition. Each condition fragment comes from webApiClass.SplitWhere,
                // built from the property name and its current value.
                foreach (var p in wfDefinition.GetType().GetProperties())
                {
                    var newlist = new List<string>() { "WF_Category", "SPR_Type", "Org1", "Org2", "Region", "Office", "Branch", "Sold_To", "Special_Agreement_NO", "Sales_Login_ID", "PG0", "PG1", "PG2", "PG3", "OEM_Type","Key_Account", "Project_Type", "Pab_NO", "Project_NO", "Node20" };
                    if (newlist.Contains(p.Name))
                    {
                        sbwhere.Append(webApiClass.SplitWhere(p.Name, p.GetValue(wfDefinition)));
                    }
                }

                DataTable dtworkflow = DbHelperSQL.ExecuteDataTable(sbwhere.ToString());
                // Any row here means another valid definition of this type matches the same
                // conditions. Nothing is saved, and the first match's name is reported with
                // batchinsert_msg_11.
                if (dtworkflow.Rows.Count > 0)
                {
                    message = Enum_Message.batchinsert_msg_11;
                    datenew = new
                    {
                        worksheetassnum = dtworkflow.Rows[0]["WF_DEFINITION_NAME"].ToString()
                    };
                    return APIResult.ResponseJson(true, message, status, datenew);
                }

                // An ID of 0 marks a new definition, which gets both create and update stamps from
                // the current user and time. An existing one only gets new update stamps. A result
                // above zero from Insert or Update counts as saved.
                if (wfDefinition.WF_Definition_ID == 0)
                {
                    wfDefinition.Create_On = DateTime.Now;
                    wfDefinition.Create_By = authuser.ID;
                    wfDefinition.Update_On = DateTime.Now;
                    wfDefinition.Update_By = authuser.ID;
                    savedStatus = WfDefinitionService.Insert(wfDefinition);
                }
                else
                {
                    wfDefinition.Update_On = DateTime.Now;
                    wfDefinition.Update_By = authuser.ID;
                    savedStatus = WfDefinitionService.Update(wfDefinition);
                }

                if (savedStatus > 0)
                {
                    message = Enum_Message.batchinsert_msg_12;
                }
                else
                {
                    message = Enum_Message.batchinsert_msg_13;
                }
            }
            else
            {
                // A missing or unreadable body only sets batchinsert_msg_18, and nothing is
                // queried or written.
                message = Enum_Message.batchinsert_msg_18;
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpPost]
        public string Get_BaseSoldToList(bool Is_Valid)
        {
            // Whole sold-to entities are returned, filtered only on their validity flag.
            var queryresult = SoldToService.IQueryable(u => u.Is_Valid == Is_Valid);
            datenew = new
            {
                obj = queryresult.ToList()
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpGet]
        public string Get_PGLevelDataList(string level)
        {
            // Only the first role's Org1 and Org2 are used, so the user must have at least one
            // role. Both are matched as substrings of the master-data columns.
            List<EMSPR.Model.Auth_Role> authRole = currentUserInfo.GetAuthRoleOrg();
            string org1 = authRole[0].Org1;
            string org2 = authRole[0].Org2;
            var list = MlfbMdService.IQueryable(u => u.Is_Valid == true && u.Org1.Contains(org1) && u.Org2.Contains(org2)).Select(u => new { u.PG0, u.PG1, u.PG2, u.PG3, u.PG4, u.PG5 });
            // Level "0" to "5" picks the PG column whose distinct values are returned. Any other
            // value matches no case, so datenew is not set by this action.
            switch (level)
            {
                case "0":
                    datenew = new
                    {
                        obj = list.Select(u => new { u.PG0 }).Distinct().ToList()
                    };
                    break;
                case "1":
                    datenew = new
                    {
                        obj = list.Select(u => new { u.PG1 }).Distinct().ToList()
                    };
                    break;
                case "2":
                    datenew = new
                    {
                        obj = list.Select(u => new { u.PG2 }).Distinct().ToList()
                    };
                    break;
                case "3":
                    datenew = new
                    {
                        obj = list.Select(u => new { u.PG3 }).Distinct().ToList()
                    };
                    break;
                case "4":
                    datenew = new
                    {
                        obj = list.Select(u => new { u.PG4 }).Distinct().ToList()
                    };
                    break;
                case "5":
                    datenew = new
                    {
                        obj = list.Select(u => new { u.PG5 }).Distinct().ToList()
                    };
                    break;
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpGet]
        public string Get_PG0LevelChild(string pg0)
        {
            // pg0 is a comma-separated list with no "All" handling. PG1s, PG2s and PG3s each run
            // their own distinct query over valid rows whose PG0 is in the list, with no
            // organisation filter.
            string[] pg0List = pg0.Split(',');
            var list = MlfbMdService.IQueryable(u => u.Is_Valid == true).Select(u => new { u.PG0, u.PG1, u.PG2, u.PG3, u.PG4, u.PG5 });
            datenew = new
            {
                obj = new
                {
                    PG1s = list.Where(u => pg0List.Contains(u.PG0)).Select(u => new { u.PG1 }).Distinct().ToList(),
                    PG2s = list.Where(u => pg0List.Contains(u.PG0)).Select(u => new { u.PG2 }).Distinct().ToList(),
                    PG3s = list.Where(u => pg0List.Contains(u.PG0)).Select(u => new { u.PG3 }).Distinct().ToList()
                }
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpGet]
        public string Get_PG1LevelChild(string pg0,string pg1)
        {
            string[] pg0List = pg0.Split(',');
            string[] pg1List = pg1.Split(',');
            var list = MlfbMdService.IQueryable(u => u.Is_Valid == true).Select(u => new { u.PG0, u.PG1, u.PG2, u.PG3, u.PG4, u.PG5 });
            // When "All" appears in the pg0 string, the PG0 condition is dropped and rows are
            // matched on PG1 alone. For example, pg0 "All" with pg1 "P1,P2" returns the PG2 and
            // PG3 values of every row whose PG1 is P1 or P2.
            if (pg0.Contains("All"))
            {
                datenew = new
                {
                    obj = new
                    {
                        PG2s = list.Where(u => pg1List.Contains(u.PG1)).Select(u => new { u.PG2 }).Distinct().ToList(),
                        PG3s = list.Where(u => pg1List.Contains(u.PG1)).Select(u => new { u.PG3 }).Distinct().ToList()
                    }
                };
            }else
            {
                datenew = new
                {
                    obj = new
                    {
                        PG2s = list.Where(u => (pg1List.Contains(u.PG1) && pg0List.Contains(u.PG0))).Select(u => new { u.PG2 }).Distinct().ToList(),
                        PG3s = list.Where(u => (pg1List.Contains(u.PG1) && pg0List.Contains(u.PG0))).Select(u => new { u.PG3 }).Distinct().ToList()
                    }
                };
            }
            

            return APIResult.ResponseJson(true, message, status, datenew);
        }
        [HttpGet]
        public string Get_PG2LevelChild(string pg0, string pg1,string pg2)
        {
            string[] pg0List = pg0.Split(',');
            string[] pg1List = pg1.Split(',');
            string[] pg2List = pg2.Split(',');
            var list = MlfbMdService.IQueryable(u => u.Is_Valid == true).Select(u => new { u.PG0, u.PG1, u.PG2, u.PG3, u.PG4, u.PG5 });
            // The four branches cover each combination of "All" in pg0 and pg1: a level holding
            // "All" loses its condition, and PG2 is always filtered. The result key here is PG3,
            // not PG3s as in the other child actions.
            if (pg0.Contains("All") && pg1.Contains("All")==false)
            {
                datenew = new
                {
                    obj = new
                    {   
                        PG3 = list.Where(u => pg2List.Contains(u.PG2) && pg1List.Contains(u.PG1)).Select(u => new { u.PG3 }).Distinct().ToList()
                    }
                };
            }else if (pg0.Contains("All") && pg1.Contains("All"))
            {
                datenew = new
                {
                    obj = new
                    {
                        PG3 = list.Where(u => pg2List.Contains(u.PG2)).Select(u => new { u.PG3 }).Distinct().ToList()
                    }
                };
            }else if(pg0.Contains("All") == false && pg1.Contains("All"))
            {
                datenew = new
                {
                    obj = new
                    {
                        PG3 = list.Where(u => pg2List.Contains(u.PG2) && pg0List.Contains(u.PG0)).Select(u => new { u.PG3 }).Distinct().ToList()
                    }
                };
            }else
            {
                datenew = new
                {
                    obj = new
                    {
                        PG3 = list.Where(u => (pg2List.Contains(u.PG2) && pg1List.Contains(u.PG1) && pg0List.Contains(u.PG0))).Select(u => new { u.PG3 }).Distinct().ToList()
                    }
                };
            }


            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpGet]
        public string Get_PG3LevelChild(string pg0, string pg1, string pg2,string pg3)
        {
            // Unlike the other child actions, each level is matched by exact equality to a single
            // value, with no comma splitting and no "All" handling.
            var list = MlfbMdService.IQueryable(u => u.Is_Valid == true).Select(u => new { u.PG0, u.PG1, u.PG2, u.PG3, u.PG4, u.PG5 });
            datenew = new
            {
                obj = new
                {
                    PG4 = list.Where(u => u.PG0 == pg0 && u.PG1 == pg1 && u.PG2 == pg2 && u.PG3 == pg3).Select(u => new { u.PG4 }).Distinct().ToList()
                }
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpGet]
        public string Get_BranchDataList(string Org1 = "", string Org2 = "")
        {
            List<EMSPR.Model.Auth_Role> authRole = currentUserInfo.GetAuthRoleOrg();
            // Org1 and Org2 values are collected across all of the user's roles and tested
            // separately. With roles (A,X) and (B,Y), a branch with Org1 A and Org2 Y is also
            // returned.
            List<string> org1 = authRole.Select(u => u.Org1).Distinct().ToList();
            List<string> org2 = authRole.Select(u => u.Org2).Distinct().ToList();
            datenew = new
            {
                obj = BarBranchService.IQueryable(u => org2.Contains(u.Org2) && org1.Contains(u.Org1))
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// All VBEZ records are returned with no filter.
        /// </summary>
        public string Get_VBEZDataList()
        {
            datenew = new
            {
                obj = VbezService.IQueryable().ToList()
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
    }
}
