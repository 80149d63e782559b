/*
 * Helpers that build SQL filter text and put model-number option codes in a fixed order; both are
 * stateless and return new strings without changing the instance.
 */
using EMSPR.Common.Json;
using EMSPR.DALFactory;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace SPR.WebAPI.Controllers.API
{
    public partial class WebApiClass
    {
        /// <summary>
        /// Returns an empty string when value is null, "All" or empty, so callers can append the
        /// result without checking it. Example: name "Area" with value "A'B" gives " and
        /// dbo.FN_CheckRepeat(','+Area,'A''B,')&gt;0 ".
        /// </summary>
        public string SplitWhere(string name, object value)
        {
            string where = "";
            if( value!=null && value.ToString()!="All" && value.ToString() != ""  )
            {
                // Doubles each single quote so the value stays inside its SQL string literal; name
                // is inserted as given.
                string safeValue = value.ToString().Replace("'", "''");
                // Node20 is cast to nvarchar(max) before the comma is prepended, while other
                // columns are concatenated directly.
                if (name == "Node20")
                {
                    where = string.Format(" and dbo.FN_CheckRepeat(','+ cast( {0} as nvarchar(max) ),'{1},')>0 ", name, safeValue);
                }
                else
                {
                    where = string.Format(" and dbo.FN_CheckRepeat(','+{0},'{1},')>0 ", name, safeValue);
                }
            }
            return where;
        }

        /// <summary>
        /// z选项排序
        /// </summary>
        /// <param name="mlfb"></param>
        /// <returns></returns>
        public string SortZOption(string mlfb)
        {
            string temp = string.Empty;
            // The Z must appear after the first three characters. The text after the last Z is
            // then cut into three-character groups and sorted with the default string comparer.
            // Example: "ABCDZB02A01" gives the groups B02 and A01 and returns "ABCDZA01B02". The
            // input comes back unchanged when there is no such Z or when that suffix's length is
            // not a multiple of three. A null mlfb throws.
            if (mlfb.Length > 3 && mlfb.Substring(3).Contains("Z"))
            {
                string[] tempZ = mlfb.Split('Z');
                if (tempZ.Length > 1)
                {
                    string zoption = tempZ[tempZ.Length - 1];
                    if (zoption.Length % 3 == 0 && zoption.Length > 0)
                    {
                        string temp2 = string.Empty;
                        for (int i = 0; i < zoption.Length / 3; i++)
                        {
                            temp2 += zoption.Substring(i * 3, 3) + "+";
                        }
                        if (!string.IsNullOrEmpty(temp2))
                        {
                            temp2 = temp2.TrimEnd('+');
                            zoption = temp2;
                        }

                        foreach (var item in zoption.Split('+').OrderBy(s => s))
                        {
                            temp += item;
                        }
                        temp = mlfb.Substring(0, mlfb.LastIndexOf('Z') + 1) + temp;
                    }
                    else
                    {
                        temp = mlfb;
                    }
                }
                else
                {
                    temp = mlfb;
                }
            }
            else
            {
                temp = mlfb;
            }
            return temp;
        }
    }
}
