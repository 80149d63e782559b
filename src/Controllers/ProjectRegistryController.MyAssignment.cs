/*
 * Serves a POST search over project-task records. It reads paging settings and optional filters
 * from a dynamic JSON body and narrows an IQueryable of V_Project_Task one filter at a time, with
 * each Where adding an AND to the ones before it. It then limits users without an admin role to
 * their own draft or assigned tasks, counts the matches, sorts and pages them, and returns the
 * page with its paging info as JSON. The current user's roles decide whether the org filters and
 * the per-user limit apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using EMSPR.Common;
using EMSPR.Common.OrderBy;
using EMSPR.Model;
using Newtonsoft.Json;
using SPR.WebAPI.Models;

namespace SPR.WebAPI.Controllers
{
    public partial class ProjectRegistryController : BaseApiController
    {
        /// <summary>
        /// Every filter below applies only when its input string is non-empty, so an empty
        /// ItemParam returns all tasks the role checks allow.
        /// </summary>
        [HttpPost]
        public string Post_SearchMyAssign(dynamic obj)
        {
            Auth_User userInfo = currentUserInfo.GetAuthUser();
            // PageParam supplies pageNum, pageSize, sortItem and sortType, and this same object
            // later carries totalnum back in the response.
            PageInfo pageInfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            var query = ProjectTaskService.IQueryable();
            // Region, office, creator, level-4 code, BDM and product line are read as
            // comma-separated lists; the other inputs are single values.
            string _projectRegion = obj.ItemParam.Region_ID;
            string _projectOffice=obj.ItemParam.Main_Office_ID;
            string _projectCreatedBy = obj.ItemParam.Created_By;
            string _projectName = obj.ItemParam.Project_Name_CN;
            string _projectCustomerName = obj.ItemParam.Customer_Name; 
            string _projectStatus = obj.ItemParam.Project_Status;
            string _projectSource=obj.ItemParam.Project_Source;
            string _projectNo = obj.ItemParam.Project_NO;
            string _projectEndUserName = obj.ItemParam.End_User_Name; 
            string _pabName = obj.ItemParam.PaB_Name_CN; 
            string _Level_4_Code =obj.ItemParam.Level_4_Code;
            string _approvedDateSart = obj.ItemParam.Approved_Date_Sart; 
            string _approvedDateEnd = obj.ItemParam.Approved_Date_End;
            string _biddingDateStart = obj.ItemParam.Bidding_Date_Start;
            string _biddingDateEnd= obj.ItemParam.Bidding_Date_End;
            string _BDM=obj.ItemParam.BDM;
            string _fullText=obj.ItemParam.FullText;
            // A value of "1" later keeps only the user's created tasks, "2" keeps only tasks
            // assigned to the user, and any other value keeps both.
            string _userAuthor=obj.ItemParam.type; 
          string _Org1 = obj.ItemParam.Org1; 
          string _Org2 = obj.ItemParam.Org2; 
          string _ProductLine=obj.ItemParam.Product_Line; 
                if (!string.IsNullOrEmpty(_ProductLine))
                {
                    // The expression starts as constant false so that OR-ing each term gives a
                    // pure disjunction: "A,B" becomes false || Product_Line.Contains("A") ||
                    // Product_Line.Contains("B").
                    System.Linq.Expressions.Expression expr = System.Linq.Expressions.Expression.Constant(false);
                    var ary = _ProductLine.Split(',');
                    // The same parameter instance must be used in every term and in the final
                    // lambda, or the lambda's body would refer to an unbound parameter.
                    var c = DynamicLinq.CreateLambdaParam<V_Project_Task>("c");
    
                    for (int i = 0; i < ary.Length; i++)
                    {
                        Type type = typeof(V_Project_Task);
                        System.Reflection.PropertyInfo property = type.GetProperty("Product_Line");
                        var values = ary[i] ;
                        // Builds c.Product_Line.Contains(value) through reflection on
                        // string.Contains(string), so each list entry is a substring match rather
                        // than an equality test.
                        var expression = System.Linq.Expressions.Expression.Call(
                      System.Linq.Expressions.Expression.Property(c, property),
                      typeof(string).GetMethod("Contains", new[] { typeof(string) }),
                      System.Linq.Expressions.Expression.Constant(values)
                    );
                        expr = DynamicLinq.Or(expr, expression);
                    }
                    // Wrapping the tree as Expression<Func<V_Project_Task, bool>> lets Where keep
                    // it as a query expression instead of compiling it to a delegate.
                    System.Linq.Expressions.Expression<Func<V_Project_Task, bool>> lamExpress =
                        DynamicLinq.GenerateTypeLambda<V_Project_Task>(c, expr);
                    query = query.Where(lamExpress);
                }

                List<Auth_Role> role =currentUserInfo.GetAuthRoleOrg();
                // Org filters are skipped only when the first role's mark contains "sales" in any
                // letter case; with no roles at all, they still apply.
                if (!(role.Count > 0 && role[0].Role_Mark.ToLower().Contains("sales")))
                {
                    if (!string.IsNullOrEmpty(_Org1))
                    {
                        // Rows whose Org1 is empty are kept alongside those whose Org1 contains
                        // the requested value.
                        query = query.Where<V_Project_Task>(u => 
                            (u.Org1.Contains(_Org1) || string.IsNullOrEmpty(u.Org1)));
                    }
             
               
                
                    if (!string.IsNullOrEmpty(_Org2))
                    {
                        query = query.Where<V_Project_Task>(u => (u.Org2.Contains(_Org2) || string.IsNullOrEmpty(u.Org2)));
                    }
                }
                if (!string.IsNullOrEmpty(_projectRegion))
                {
                    string[] regionId = _projectRegion.Split(',');
                    // This is exact membership: "10,20" keeps rows whose Region_ID equals "10" or
                    // "20".
                    query = query.Where<V_Project_Task>(u => regionId.Contains(u.Region_ID));
                }
                if (!string.IsNullOrEmpty(_projectOffice))
                {
                    string[] mainOfficeID = _projectOffice.Split(',');
                    query = query.Where<V_Project_Task>(u => mainOfficeID.Contains(u.Main_Office_ID));
                }
                if (!string.IsNullOrEmpty(_projectCreatedBy))
                {
                    // Each entry is converted with Convert.ToInt32, so a non-numeric entry raises
                    // FormatException.
                    var Created_Bylist =
                        _projectCreatedBy.Split(',').ToList().Select(u => { return Convert.ToInt32(u); });
                    query = query.Where(u => Created_Bylist.Contains(u.Created_By));
                }
                if (!string.IsNullOrEmpty(_projectName))
                {
                    // Name and partner filters match substrings, while the status filter below
                    // needs an exact match.
                    query = query.Where<V_Project_Task>(u => u.Project_Name_CN.Contains(_projectName));

   
                }
                if (!string.IsNullOrEmpty(_pabName))
                {
                    query = query.Where<V_Project_Task>(u => u.Pab_List.Contains(_pabName));


                }
                if (!string.IsNullOrEmpty(_projectStatus))
                {
                    query = query.Where<V_Project_Task>(u => u.Project_Status==_projectStatus);


                }

                if (!string.IsNullOrEmpty(_projectSource))
                {
                    // Source and project number must be integer strings, or Convert.ToInt32 throws
                    // FormatException.
                    var _newprojectSource = Convert.ToInt32(_projectSource);
                    query = query.Where<V_Project_Task>(u => u.Project_Source == _newprojectSource);


                }
                if (!string.IsNullOrEmpty(_projectNo))
                {
                    var newprojectNo = Convert.ToInt32(_projectNo);
                query = query.Where<V_Project_Task>(u => u.Project_NO == newprojectNo);


                }
                if (!string.IsNullOrEmpty(_Level_4_Code))
                {
                    string[] Level4Código = _Level_4_Code.Split(',');
                    query = query.Where<V_Project_Task>(u => Level4Código.Contains(u.Level_4_Code));


                }
                if (!string.IsNullOrEmpty(_projectCustomerName))
                {
                    // The customer input is compared for equality against the Cusomer_NO column,
                    // not matched against a name.
                    query = query.Where<V_Project_Task>(u => u.Cusomer_NO ==_projectCustomerName);


                }
                if (!string.IsNullOrEmpty(_projectEndUserName))
                {
                    query = query.Where<V_Project_Task>(u => u.End_User_Name_CN.Contains(_projectEndUserName));


                }
             

                // Date bounds are inclusive, and rows with a null Approved_Date pass both the
                // start and the end bound; the text is parsed with the current culture.
                if (!string.IsNullOrEmpty(_approvedDateSart))
                {
                    var approvedDateSart = Convert.ToDateTime(_approvedDateSart);
                    query = query.Where<V_Project_Task>(u => u.Approved_Date >=approvedDateSart || u.Approved_Date==null);


                }

                if (!string.IsNullOrEmpty(_approvedDateEnd))
                {
                    var approvedDateEnd=Convert.ToDateTime(_approvedDateEnd);
                    query = query.Where<V_Project_Task>(u => u.Approved_Date <= approvedDateEnd || u.Approved_Date == null);


                }

                if (!string.IsNullOrEmpty(_biddingDateStart))
                {
                    var biddingDateStart=Convert.ToDateTime(_biddingDateStart);
                    // Bidding dates follow the same rule: inclusive bounds, and null dates always
                    // pass.
                    query = query.Where<V_Project_Task>(u =>u.Bidding_Date >= biddingDateStart || u.Bidding_Date == null );


                }

                if (!string.IsNullOrEmpty(_biddingDateEnd))
                {
                    var biddingDateEnd=Convert.ToDateTime(_biddingDateEnd);
                    query = query.Where<V_Project_Task>(u =>u.Bidding_Date <= biddingDateEnd || u.Bidding_Date == null );


                }
                if (!string.IsNullOrEmpty(_BDM))
                {
                    
                    string[] bdm = _BDM.Split(',');
                    query = query.Where<V_Project_Task>(u => bdm.Contains(u.BDM));
                }
                if (!string.IsNullOrEmpty(_fullText))
                {
                    // A row matches when any of the seven name or status columns contains the
                    // text.
                    query = query.Where<V_Project_Task>(u => u
            .Project_Name_CN.Contains(_fullText)||
                    u.Project_Name_EN.Contains(_fullText) || 
                    u.Project_Status_Name.Contains(_fullText) ||
                    u.Branch_Name_CN.Contains(_fullText) ||
                    u.Branch_Name_EN.Contains(_fullText) ||
                    u.SalesRegion_Name.Contains(_fullText) ||
                    u.Main_Office_Name.Contains(_fullText));


                }

                // Unlike the sales check, this looks at every role and needs a mark equal to
                // "admin" once lowered.
                var roleOrg = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();
            // The per-user limit applies only to users without an admin role whose ID is zero or
            // more.
            if (!(roleOrg.Count>0)&&userInfo.ID >=0)
            {
              if(_userAuthor=="1")
                {
                    query = query.Where<V_Project_Task>(u => u.Project_Status == "0001" && u.Created_By==userInfo.ID );
                }
                else if (_userAuthor == "2")
                {
                    // Assignment is matched by the literal "ULTIMUS/" prefix joined to the user's
                    // Login_ID, together with UltimusStatus equal to 1.
                    query = query.Where<V_Project_Task>(u => u.ASSIGNEDTOUSER == "ULTIMUS/"+userInfo.Login_ID && u.UltimusStatus == 1 );
                }
                else
                {
                    query = query.Where<V_Project_Task>(u => (u.ASSIGNEDTOUSER == "ULTIMUS/"+userInfo.Login_ID && u.UltimusStatus == 1) || (u.Project_Status == "0001" && u.Created_By==userInfo.ID));
                }
            }
                // The total is taken after every filter but before paging, so it counts all
                // matches rather than just the current page.
                pageInfo.totalnum = query.ToList().Count;
                if (string.IsNullOrEmpty(pageInfo.sortItem))
                {
                    query = query.OrderByDescending(u => u.ID);
                }
                else
                {
                    // OrderBySelf sorts by the property name and direction taken from the request;
                    // with no sort item, the newest ID comes first.
                    query = query.OrderBySelf(pageInfo.sortItem, pageInfo.sortType); // 自已方法调用动态排序 
                }
                // Example: with pageSize 20 and pageNum 3, the query skips 40 rows and returns
                // rows 41 to 60; pageNum 1 skips none.
                var dt = query.Skip(pageInfo.pageSize * (pageInfo.pageNum - 1)).Take(pageInfo.pageSize);

               // The page rows and pageInfo, which now holds totalnum, are stored together for the
               // response.
               datenew=new h<List<V_Project_Task>, PageInfo>(dt.ToList(), pageInfo);
       

            // The response always reports success as true; errors thrown above, such as a failed
            // number or date conversion, exit before this line.
            return Models.APIResult.ResponseJson(true, message, status, datenew);
        }

    }
}
