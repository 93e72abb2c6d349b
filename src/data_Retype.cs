/*
 * Keeps the Retype table of codes and their names, using the same SqlHelper and "sqlcon"
 * connection as data_DailyManage. Insert, lookup by id, update and delete bind their values
 * through Param, which turns null into an empty string. getList returns every column, while
 * GetTable returns only the Retype and Rename columns.
 */
using System.Data;
using System.Data.SqlClient;
using MaiWenKernel;

namespace Account2022.DataManage
{
    public class data_Retype
    {
        private static SqlParameter Param(string name, string value)
        {
            return new SqlParameter(name, value ?? string.Empty);
        }

        /// <summary>
        /// 新增往来账户
        /// </summary>
        public int  CrateRetype(string Retype,string Rename)
        {
            // Retype arrives here as a string, while updateAccount takes it as an int. Both are
            // sent as string parameters.
            string sql = "insert into Retype (Retype ,Rename) VALUES( "
                   + "@Retype,@Rename) ";
            SqlParameter[] param = new SqlParameter[]
            {
                Param("@Retype", Retype),
                Param("@Rename", Rename)
            };
            int isok = MaiWenKernel.BaseUtils.SqlHelper.ExecuteNonQuery(SysContents.dic_config["sqlcon"],CommandType.Text, sql, param);
            return isok;
        }

        public DataTable getList()
        {
            // Returns all columns, including id, which DeleteRetype, GetoneAccount and
            // updateAccount use as their key.
            string sql = "select*from Retype";
            DataTable dt = MaiWenKernel.BaseUtils.SqlHelper.ExecuteDataset(SysContents.dic_config["sqlcon"],CommandType.Text, sql).Tables[0];
            return dt;
        }
        /// <summary>
        /// 删除往来账户
        /// </summary>
        public int DeleteRetype(string id)
        {
            string sql = "DELETE FROM Retype where id=@id";
            int isok = MaiWenKernel.BaseUtils.SqlHelper.ExecuteNonQuery(SysContents.dic_config["sqlcon"], CommandType.Text, sql, Param("@id", id));
            return isok;
        }
        /// <summary>
        /// Leaves out id, so rows from this table cannot be passed to the id-based methods.
        /// </summary>
        public DataTable GetTable()
        {
            string sql = "SELECT   Retype, Rename FROM Retype";
            DataTable dt = MaiWenKernel.BaseUtils.SqlHelper.ExecuteDataset(SysContents.dic_config["sqlcon"], CommandType.Text, sql).Tables[0];
            return dt;
        }

        /// <summary>
        /// 查询id记录
        /// </summary>
        public DataTable GetoneAccount(string id)
        {
            // Gives an empty table when no row has this id.
            string sql = "select * from Retype where id =@id ";
            DataTable dt = MaiWenKernel.BaseUtils.SqlHelper.ExecuteDataset(SysContents.dic_config["sqlcon"], CommandType.Text, sql, Param("@id", id)).Tables[0];
            return dt;
        }

        /// <summary>
        /// 修改往来账户
        /// </summary>
        internal int updateAccount(int Retype, string Rename, int toid)
        {
            // Both int arguments are turned into strings before binding. The row is chosen by
            // toid, and Retype and Rename are overwritten together.
            string sql = "update Retype set Retype=@Retype,Rename=@Rename where id=@id; ";
            SqlParameter[] param = new SqlParameter[]
            {
                Param("@Retype", Retype.ToString()),
                Param("@Rename", Rename),
                Param("@id", toid.ToString())
            };
            int isok = MaiWenKernel.BaseUtils.SqlHelper.ExecuteNonQuery(SysContents.dic_config["sqlcon"], CommandType.Text, sql, param);
            return isok;
        }

    }
}
