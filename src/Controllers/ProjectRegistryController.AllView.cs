/*
 * Serves a POST request for a paged, filtered list of project registry view rows. Paging settings
 * come from PageParam and optional filters from ItemParam. The query starts from rows in five
 * fixed status codes, and each non-empty filter adds one more Where, so filters combine with AND.
 * Comma-separated filters match any of their values, and the product-line filter is built by hand
 * as an expression tree of OR-ed substring tests. After duplicates are removed, Potential_Volume
 * is summed and rows are counted over the whole filtered set, then one ordered page is cut out and
 * returned with the paging info and the sum.
 */
namespace SPR.WebAPI.Controllers
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SPR.WebAPI.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net.Http;
    using System.Web;
    using System.Web.Http;
    using EMSPR.Model;
    using EMSPR.IBLL;
    using EMSPR.Common;
    using EMSPR.Common.OrderBy;
    using System.Reflection;
    using System.Data.Entity;


    public partial class ProjectRegistryController : BaseApiController
    {
        /// <summary>
        /// obj must carry PageParam (JSON text for PageInfo) and ItemParam. Any filter field that
        /// is null or empty is skipped, so an empty ItemParam lists every row in the five base
        /// statuses.
        /// </summary>
        [HttpPost]
        public string Post_AllView(dynamic obj)
        {

            // The same PageInfo instance is returned to the caller after totalnum is filled in
            // below.
            PageInfo d = JsonConvert.DeserializeObject<PageInfo>(Convert.ToString(obj.PageParam));

            // All filter values are read as strings here. Numeric and date filters are converted
            // further down, and only when they are non-empty.
            string _regionId = obj.ItemParam.Region_ID;
            string _mainOfficeId = obj.ItemParam.Main_Office_ID;
            string _createdBy = obj.ItemParam.Created_By;
            string _projectName = obj.ItemParam.Project_Name_CN;    //项目名称
            string _pabName = obj.ItemParam.PaB_Name_CN;    //测试组织
            string _projectStatus = obj.ItemParam.Project_Status; //项目状态
            string _projectSource = obj.ItemParam.Project_Source;   //项目来源
            string _projectNO = obj.ItemParam.Project_NO;  //EMS项目号
            string _level4Code = obj.ItemParam.Level_4_Code;   //产品型号
            string _projectCustomerName = obj.ItemParam.Customer_Name;  //客户名称
            string _projectEndUserName = obj.ItemParam.End_User_Name; //终端客户名称
            string _approvedDateSart = obj.ItemParam.Approved_Date_Sart;    //立项日期
            string _approvedDateEnd = obj.ItemParam.Approved_Date_End;  //立项日期
            string _biddingDateStart = obj.ItemParam.Bidding_Date_Start;    //招标日期
            string _biddingDateEnd = obj.ItemParam.Bidding_Date_End;    //招标日期
            string _winRate = obj.ItemParam.Win_Rate;    //赢得机会
            string _bdm = obj.ItemParam.BDM; //BDM
            string _fullText = obj.ItemParam.FullText;//全文搜索
            string _productLine = obj.ItemParam.Product_Line;//CV BG或空


            var projectStatus = new List<string>();//记录指定的项目状态值
            projectStatus.Add("0004");
            projectStatus.Add("0005");
            projectStatus.Add("0010");
            projectStatus.Add("0011");
            projectStatus.Add("0012");

            // Every later filter narrows this base query. A Project_Status filter with a code
            // outside these five therefore returns no rows.
            var query = VProjectRegistryService.IQueryable(u => projectStatus.Contains(u.Project_Status));

            if (!string.IsNullOrEmpty(_productLine))
            {
                // A false seed lets each product line be OR-ed on in turn. With one value the
                // condition reduces to that single test.
                Expression seachCondition = Expression.Constant(false);

                // For example, "CV,BG" gives two terms, c.Product_Line.Contains("CV") and
                // c.Product_Line.Contains("BG"). An empty segment, such as one from a trailing
                // comma, gives Contains(""), which matches every non-null product line.
                var typeList = _productLine.Split(',');
                var param = DynamicLinq.CreateLambdaParam<V_Project_Registry>("c");
                for (int i = 0; i < typeList.Length; i++)
                {

                    PropertyInfo property = typeof(V_Project_Registry).GetProperty("Product_Line");
                    var type = typeList[i];
                    // This is a substring test built as a string.Contains call node, unlike the
                    // exact-value list filters below.
                    Expression body = Expression.Call(

                    Expression.Property(param, property), typeof(string).GetMethod("Contains", new[] { typeof(string) }), Expression.Constant(type));

                    seachCondition = DynamicLinq.Or(seachCondition, body);
                }
                // The OR chain is wrapped into a lambda over the same parameter c, so it can be
                // passed to Where.
                Expression<Func<V_Project_Registry, bool>> realseachCondition = DynamicLinq.GenerateTypeLambda<V_Project_Registry>(param, seachCondition);
                query = query.Where(realseachCondition);
            }


            if (!string.IsNullOrEmpty(_regionId))
            {
                // The match is exact per value: "A,B" keeps rows whose Region_ID is exactly A or
                // B.
                var regionId = _regionId.Split(',');

                query = query.Where(u => regionId.Contains(u.Region_ID));
            }
            if (!string.IsNullOrEmpty(_mainOfficeId))
            {
                var mainOfficeID = _mainOfficeId.Split(',');

                query = query.Where(u => mainOfficeID.Contains(u.Main_Office_ID));
            }

            //创建人
            if (!string.IsNullOrEmpty(_createdBy))
            {
                // Each entry is converted with Convert.ToInt32, so a non-numeric entry throws a
                // FormatException when the list is enumerated.
                var created_Bylist = _createdBy.Split(',').ToList().Select(u => Convert.ToInt32(u));

                query = query.Where(u => created_Bylist.Contains(u.Created_By));
            }
            //项目名称
            if (!string.IsNullOrEmpty(_projectName))
            {
                query = query.Where(u => u.Project_Name_CN.Contains(_projectName));
            }
            //测试组织
            if (!string.IsNullOrEmpty(_pabName))
            {
                query = query.Where(u => u.Pab_List.Contains(_pabName));
            }
            //项目状态
            if (!string.IsNullOrEmpty(_projectStatus))
            {

                query = query.Where(u => u.Project_Status == _projectStatus);
            }
            //项目来源
            if (!string.IsNullOrEmpty(_projectSource))
            {
                // A single value with an exact match. A non-numeric value throws before the query
                // runs.
                var projectSource = Convert.ToInt32(_projectSource);
                query = query.Where(u => u.Project_Source == projectSource);
            }
            //EMS项目号
            if (!string.IsNullOrEmpty(_projectNO))
            {
                var projectNo = Convert.ToInt32(_projectNO);
                query = query.Where(u => u.Project_NO == projectNo);
            }
            //产品型号
            if (!string.IsNullOrEmpty(_level4Code))
            {
                var level4Code = _level4Code.Split(',');

                query = query.Where(u => level4Code.Contains(u.Level_4_Code));
            }

            //客户名称
            if (!string.IsNullOrEmpty(_projectCustomerName))
            {
                // This compares the customer field by exact equality on Cusomer_NO, not by
                // substring.
                query = query.Where(u => u.Cusomer_NO == _projectCustomerName);
            }
            //终端客户名称
            if (!string.IsNullOrEmpty(_projectEndUserName))
            {
                query = query.Where(u => u.End_User_Name_CN.Contains(_projectEndUserName));
            }

            //立项日期
            if (!string.IsNullOrEmpty(_approvedDateSart))
            {
                // The bound is inclusive, and rows with no Approved_Date are kept. With both start
                // and end given, the result is start <= date <= end, plus the null-date rows.
                var approvedDateSart = Convert.ToDateTime(_approvedDateSart);

                query = query.Where(u => u.Approved_Date >= approvedDateSart || u.Approved_Date == null);
            }
            if (!string.IsNullOrEmpty(_approvedDateEnd))
            {
                var approvedDateEnd = Convert.ToDateTime(_approvedDateEnd);

                query = query.Where(u => u.Approved_Date <= approvedDateEnd || u.Approved_Date == null);
            }

            //招标日期
            if (!string.IsNullOrEmpty(_biddingDateStart))
            {
                // Same rule as the approval dates: an inclusive bound that keeps null Bidding_Date
                // rows.
                var biddingDateStart = Convert.ToDateTime(_biddingDateStart);

                query = query.Where(u => u.Bidding_Date >= biddingDateStart || u.Bidding_Date == null);
            }

            if (!string.IsNullOrEmpty(_biddingDateEnd))
            {
                var biddingDateEnd = Convert.ToDateTime(_biddingDateEnd);

                query = query.Where(u => u.Bidding_Date <= biddingDateEnd || u.Bidding_Date == null);
            }

            //赢得机会
            if (!string.IsNullOrEmpty(_winRate))
            {
                // A substring match on Win_Rate, so a shorter value can match several rates.
                query = query.Where(u => u.Win_Rate.Contains(_winRate));
            }

            //BDM
            if (!string.IsNullOrEmpty(_bdm))
            {
                var bdm = _bdm.Split(',');

                query = query.Where(u => bdm.Contains(u.BDM));
            }

            //关键词搜索
            if (!string.IsNullOrEmpty(_fullText))
            {
                // A row matches if the keyword appears anywhere in any of these seven text
                // columns.
                query = query.Where(u => u.Project_Name_CN.Contains(_fullText) || u.Project_Name_EN.Contains(_fullText) || u.Project_Status_Name.Contains(_fullText)
                                    || u.Branch_Name_CN.Contains(_fullText) || u.Branch_Name_EN.Contains(_fullText) || u.SalesRegion_Name.Contains(_fullText)
                                    || u.Main_Office_Name.Contains(_fullText));
            }

            // Duplicates are removed before the sum and the count, so a repeated row adds to
            // neither.
            query = query.Distinct();

            // The sum is taken over the full filtered set, before ordering and paging, so it
            // covers every page.
            var countPG0 = query.Sum(u => u.Potential_Volume);

            //总记录数
            d.totalnum = query.ToList().Count();
            //这是排序问题 如果不指定某列排序的话 会报错 - 分页方法需要一个有序的集合
            if (string.IsNullOrEmpty(d.sortItem))
            {
                // By default rows come highest ID first.
                query = query.OrderByDescending(u => u.ID);
            }
            else
            {
                query = query.OrderBySelf(d.sortItem, d.sortType);
            }
            // pageNum is 1-based. For example, pageSize 20 and pageNum 3 skip 40 rows and take
            // rows 41 to 60. With pageNum 1 nothing is skipped.
            var data = query.Skip(d.pageSize * (d.pageNum - 1)).Take(d.pageSize);

            // Nothing in this method changes this value, so custom reports it as 0.
            int totalVolume = 0;
            // items holds only the current page, while pageInfo.totalnum and countPG0 describe the
            // whole filtered set.
            datenew = new
            {
                items = data.ToList()                       //结果
                  ,
                pageInfo = d                            //返回用于分页的当前所在的页数等信息
                  ,
                custom = new                                //返回自定义的字段内容
                {
                    countPG0,
                    totalVolume = totalVolume,
                    Testcue_VolumeMax = 0,
                    Testcue_VolumeAvg = 0,
                },
            };
            // The anonymous object built above becomes the data payload of the JSON string
            // returned to the caller.
            return APIResult.ResponseJson(true, message, status, datenew);


        }


    }
}
