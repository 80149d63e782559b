using System;

namespace EMSPR.Model
{
    public class Proc_DG_Project_EPCInfo_DT
    {
        public string City_Code { get; set; }
        public Guid FORMID { get; set; }
        public int ID { get; set; }
    }
}
