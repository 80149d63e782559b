/*
 * Holds a PG0, PG1 and PG2 triple and no key property.
 */
using System;

namespace EMSPR.Model
{
    public class DG_PG1_PG2_Mapping
    {
        public string PG0 { get; set; }
        public string PG1 { get; set; }
        public string PG2 { get; set; }
    }
}
