/*
 * Finds the valid category '0004' workflow definitions for an org, region and office. It prefers
 * WF_Type '2' rows that name the given sales login or leave it blank, and falls back to WF_Type
 * '1' rows when none match. Both queries use the same contains-style parameters and the same
 * Node20 rule.
 */
using EMSPR.Common;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace SPR.WebAPI.DOA
{
    public class ProjectNextStep
    {
        public PublicClass pc = new PublicClass();
        public DataTable GetNextStepInfo(string org1, string org2, string region, string office, string branch, string salesCode, string node20)
        {
            // Unlike Get_WF_Define, region and office have no blank-column fallback here.
            string sql1 = @"  select * from [dbo].[WF_Definition] where is_valid='1' and wf_category='0004' and  WF_Type='1' and org1 like @org1  and org2 like @org2 and region like @region and office like @office ";
            string sql2 = @"  select * from [dbo].[WF_Definition] where is_valid='1' and wf_category='0004' and  WF_Type='2' and org1 like @org1  and org2 like @org2 and region like @region and office like @office  and (Sales_Login_ID like @salesCode or isnull(Sales_Login_ID,'')='') ";
            if (!string.IsNullOrEmpty(node20) && node20 == "2")
            {
                sql1 += " and cast(Node20 as nvarchar(max)) = '1' ";
                sql2 += " and cast(Node20 as nvarchar(max)) = '1' ";
            }
            else
            {
                sql1 += " and cast(Node20 as nvarchar(max)) = '0' ";
                sql2 += " and cast(Node20 as nvarchar(max)) = '0' ";
            }
            // Descending order on Sales_Login_ID puts definitions that name a specific login ahead
            // of those with a blank or NULL login.
            sql2 += " order by Sales_Login_ID desc ";
            DataTable dt = pc.ExecuteDataTable(sql2, BuildParameters(org1, org2, region, office, salesCode));
            if (dt == null || dt.Rows.Count <= 0)
            {
                dt = pc.ExecuteDataTable(sql1, BuildParameters(org1, org2, region, office, salesCode));
            }
            return dt;
        }

        /// <summary>
        /// Built afresh for each query so that the two commands never share SqlParameter objects;
        /// null values become '%%'.
        /// </summary>
        private static SqlParameter[] BuildParameters(string org1, string org2, string region, string office, string salesCode)
        {
            return new SqlParameter[]{
                    new SqlParameter("@org1", "%" + org1 + "%"),
                    new SqlParameter("@org2", "%" + org2 + "%"),
                    new SqlParameter("@region", "%" + region + "%"),
                    new SqlParameter("@office", "%" + office + "%"),
                    new SqlParameter("@salesCode", "%" + salesCode + "%")
            };
        }
    }
}
