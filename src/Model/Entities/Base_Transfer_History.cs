/*
 * Declares an empty model type; it has no properties and holds no data.
 */
namespace EMSPR.Model
{
    public class Base_Transfer_History
    {
    }
}
