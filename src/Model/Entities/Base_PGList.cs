/*
 * Holds one PG0 to PG7 chain per row with a status string and organization codes, using string
 * audit users and the names Create_Date and Update_Date.
 */
using System;

namespace EMSPR.Model
{
    public class Base_PGList
    {
        public string Create_By { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime Create_Date { get; set; }
        public int ID { get; set; }
        public string Update_By { get; set; }
        public DateTime? Update_Date { get; set; }
        public string PG0 { get; set; }
        public string PG1 { get; set; }
        public string PG2 { get; set; }
        public string PG3 { get; set; }
        public string PG4 { get; set; }
        public string PG5 { get; set; }
        public string PG6 { get; set; }
        public string PG7 { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string Status { get; set; }
    }
}
