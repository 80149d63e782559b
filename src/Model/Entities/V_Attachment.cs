/*
 * Describes one attached file with the form Guid it belongs to, its own File_Id, name, type, size,
 * path and creator. Is_Active is an int?, not a bool, so code compares it with a number.
 */
using System;

namespace EMSPR.Model
{
    public class V_Attachment
    {
        public DateTime? Created_On { get; set; }
        public Guid FORMID { get; set; }
        public Guid File_Id { get; set; }
        public string File_Name { get; set; }
        public string File_Type { get; set; }
        public int? File_Size { get; set; }
        public string Created_Name { get; set; }
        public int ID { get; set; }
        public string File_Path { get; set; }
        public int? Created_By { get; set; }
        public int? Is_Active { get; set; }
    }
}
