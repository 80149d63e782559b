/*
 * Holds one comment on a form identified by the Guid Formid, with remark and content text,
 * invitation fields, a view list, SPR type, creator role and audit fields.
 */
using System;

namespace EMSPR.Model
{
    public class Proc_Comments
    {
        public int? Created_By { get; set; }
        public DateTime? Created_On { get; set; }
        public string Created_Role { get; set; }
        public Guid Formid { get; set; }
        public int Id { get; set; }
        public string Invited { get; set; }
        public string Remark { get; set; }
        public string SPR_Type { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
        public string Invited_By { get; set; }
        public string View_List { get; set; }
        public string Content { get; set; }
    }
}
