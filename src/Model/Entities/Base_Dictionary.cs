/*
 * Holds typed code and name entries with a sort number and validity flag, scoped by organization
 * codes and stamped with audit fields.
 */
using System;

namespace EMSPR.Model
{
    public class Base_Dictionary
    {
        public string Code { get; set; }
        public int? Create_By { get; set; }
        public DateTime Create_On { get; set; }
        public int ID { get; set; }
        public bool? Is_Valid { get; set; }
        public string Name { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        /// <summary>
        /// Nullable, so a missing sort position is null rather than zero.
        /// </summary>
        public int? Sort { get; set; }
        public string Type { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
    }
}
