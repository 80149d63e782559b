/*
 * Attaches an EPC entry to a project form by its Guid FORMID, with CN and EN names, an address,
 * and province and city each held as both code and name.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_DG_Project_EPCInfo_DT
    {
        public string City_Code { get; set; }
        public Guid FORMID { get; set; }
        public int ID { get; set; }
        public string EPCNameCN { get; set; }
        public string EPCNameEN { get; set; }
        public string EPCAddress { get; set; }
        public string Province_Code { get; set; }
        public string Province_Name { get; set; }
        public string City_Name { get; set; }
    }
}
