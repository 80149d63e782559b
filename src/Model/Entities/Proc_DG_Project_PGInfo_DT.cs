/*
 * Attaches a PG0, PG1, PG2 line with nullable quantity and volume to a project form by its Guid
 * FORMID.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_DG_Project_PGInfo_DT
    {
        public Guid FORMID { get; set; }
        public int ID { get; set; }
        public string PG2 { get; set; }
        public int? Qty { get; set; }
        public string PG0 { get; set; }
        public string PG1 { get; set; }
        public decimal? Volume { get; set; }
    }
}
