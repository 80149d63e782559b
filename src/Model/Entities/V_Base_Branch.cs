/*
 * One branch row with four level fields, English and Chinese level-4 names, organisation codes, a
 * special label and audit stamps. Create_On is non-nullable and reads DateTime.MinValue when
 * unset, while Update_On stays null until set.
 */
using System;

namespace EMSPR.Model
{
    public class V_Base_Branch
    {
        public int ID { get; set; }
        public string Level_1 { get; set; }
        public string Level_4_CN { get; set; }
        public string Level_4_EN { get; set; }
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string Project_Special_Label { get; set; }
        public int? Create_By { get; set; }
        public DateTime Create_On { get; set; }
        public string Level_2 { get; set; }
        public string Level_3 { get; set; }
        public string Level_4_Code { get; set; }
        public int? Update_By { get; set; }
        public DateTime? Update_On { get; set; }
    }
}
