/*
 * Builds nested menu JSON by recursion. Each call serializes the menus whose parent key equals
 * parentId and embeds, as ChildNodes, the array built for that menu's own key.
 */
using EMSPR.Common.Json;
using EMSPR.Model;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SPR.WebAPI
{
  public  class MenuClass
    {
        public string ToMenuJson(List<Auth_Menu> data, string parentId)
        {
            StringBuilder Tree = new StringBuilder();
            Tree.Append("[");
            var list = data.Select(t => new { t.Menu_ID, t.Menu_Key, t.Menu_Key_Parent, t.Sort }).ToList().FindAll(t => t.Menu_Key_Parent == parentId);
            if (list.Count > 0)
            {
                foreach (var entity in list)
                {
                    string strJson = Json.ToJson(entity);
                    string key = entity.Menu_Key.ToString();
                    // Inserts before the serialized object's last character, its closing brace, so
                    // a leaf {"Menu_ID":1,...} becomes {"Menu_ID":1,...,"ChildNodes":[]}.
                    strJson = strJson.Insert(strJson.Length - 1, ",\"ChildNodes\":" + ToMenuJson(data, key));
                    Tree.Append(strJson + ",");
                }
                // Removes the trailing comma; when no menu matches, the result stays "[]".
                Tree = Tree.Remove(Tree.Length - 1, 1);
            }
            Tree.Append("]");
            return Tree.ToString();
        }
    }
    
}
