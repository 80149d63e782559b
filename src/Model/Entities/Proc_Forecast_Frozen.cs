using System;

namespace EMSPR.Model
{
    public class Proc_Forecast_Frozen
    {
        public string Created_By { get; set; }
        public DateTime? Created_On { get; set; }
        public Guid FORMID { get; set; }
        public string Fiscal_Year { get; set; }
        public string Month { get; set; }
        public string Update_By { get; set; }
        public DateTime? Update_On { get; set; }
    }
}
