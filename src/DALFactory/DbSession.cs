using EMSPR.IDAL;
using EMSPR.Model;

namespace EMSPR.DALFactory
{
    /// <summary>
    /// The DALs that code outside the services reads through.
    /// </summary>
    public class DbSession
    {
        public IBaseDAL<Auth_User> Auth_UserDAL { get; } = new BaseDAL<Auth_User>();
        public IBaseDAL<Auth_Role> Auth_RoleDAL { get; } = new BaseDAL<Auth_Role>();
        public IBaseDAL<Auth_User_Relation> Auth_User_RelationDAL { get; } = new BaseDAL<Auth_User_Relation>();
        public IBaseDAL<V_User_Info> V_User_InfoDAL { get; } = new BaseDAL<V_User_Info>();
    }
}
