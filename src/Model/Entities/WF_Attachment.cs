/*
 * Records one file, by File_Id, attached to the form FORMID.
 */
using System;

namespace EMSPR.Model
{
    public class WF_Attachment
    {
        public DateTime? Created_On { get; set; }
        public Guid FORMID { get; set; }
        public Guid File_Id { get; set; }
        public int ID { get; set; }
    }
}
