using System;

namespace EMSPR.Model
{
    public class V_Attachment
    {
        public DateTime? Created_On { get; set; }
        public Guid FORMID { get; set; }
    }
}
