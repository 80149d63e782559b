/*
 * Links an OEM number to an OEM_PG value for a FYearCode value.
 */
using System;

namespace EMSPR.Model
{
    public class Base_OEM_Biz_Detail
    {
        public string FYearCode { get; set; }
        public string OEM_NO { get; set; }
        public string OEM_PG { get; set; }
    }
}
