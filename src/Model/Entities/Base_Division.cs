/*
 * Pairs a PG0 code with a PG3 code within an organization pair, with nullable creation and update
 * audit fields.
 */
using System;

namespace EMSPR.Model
{
    public class Base_Division
    {
        public int? Create_By { get; set; }
        public DateTime? Create_On { get; set; }
        public int ID { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string PG0 { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string PG3 { get; set; }
    }
}
