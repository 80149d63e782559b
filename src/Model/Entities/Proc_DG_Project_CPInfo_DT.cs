/*
 * Attaches a CP name pair, CN and EN, to a project form by its Guid FORMID.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_DG_Project_CPInfo_DT
    {
        public Guid FORMID { get; set; }
        public int ID { get; set; }
        public string CPNameCN { get; set; }
        public string CPNameEN { get; set; }
    }
}
