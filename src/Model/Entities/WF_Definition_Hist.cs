/*
 * Declares an empty WF_Definition_Hist class with no properties.
 */
namespace EMSPR.Model
{
    public class WF_Definition_Hist
    {
    }
}
