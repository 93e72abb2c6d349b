/*
 * Runs SQL against SQL Server using a new connection for each call, built from the given
 * connection string and disposed before the call returns. CreateCommand gives each command its
 * type and parameters. ExecuteNonQuery returns the count of affected rows, and ExecuteDataset
 * returns every result set in a DataSet.
 */
using System.Data;
using System.Data.SqlClient;

namespace MaiWenKernel.BaseUtils
{
    public static class SqlHelper
    {
        private static SqlCommand CreateCommand(SqlConnection conn, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand(commandText, conn);
            cmd.CommandType = commandType;
            // An SqlParameter that is already in another command's collection makes AddRange
            // throw, so parameter objects cannot be reused across calls.
            cmd.Parameters.AddRange(commandParameters);
            return cmd;
        }

        /// <summary>
        /// 执行命令, 返回受影响的行数
        /// </summary>
        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                SqlCommand cmd = CreateCommand(conn, commandType, commandText, commandParameters);
                int isok = cmd.ExecuteNonQuery();
                return isok;
            }
        }

        /// <summary>
        /// 执行查询, 返回数据集
        /// </summary>
        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                // No Open here: SqlDataAdapter.Fill opens a closed connection itself and closes it
                // again afterwards.
                SqlCommand cmd = CreateCommand(conn, commandType, commandText, commandParameters);
                DataSet ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds);
                return ds;
            }
        }
    }
}
