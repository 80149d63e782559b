/*
 * Carries a single Path string, with no validation or behavior.
 */
namespace SPR.WebAPI.Models
{
   public class OcrModel
    {
        public string Path { get; set; }
        
    }
}
