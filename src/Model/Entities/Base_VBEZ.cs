using System;

namespace EMSPR.Model
{
    public class Base_VBEZ
    {
        [System.ComponentModel.DataAnnotations.Key]
        public string Login_ID { get; set; }
        public string VBEZ_Info { get; set; }
    }
}
