/*
 * Stores, edits, deletes and totals rows of the Dailyaccount table through SqlHelper, with every
 * call using the connection string kept under "sqlcon" in SysContents.dic_config. Inserts, updates
 * and single-row lookups or deletes pass their values as SqlParameters built by Param. The sum
 * queries instead append a where fragment built by the caller to the SQL text. Paging goes through
 * the PUB_PAGECHANGE stored procedure, which returns the total row count in an output parameter.
 * New rows start with has_rz '0', and set_has_rz or set_invoice later set a flag to 1 on one id.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MaiWenKernel;

namespace Account2022.DataManage
{
    public class data_DailyManage
    {
        /// <summary>
        /// Every value is sent as a string, and null becomes an empty string, so a null argument
        /// still gives the parameter a value instead of leaving it unsupplied.
        /// </summary>
        private static SqlParameter Param(string name, string value)
        {
            return new SqlParameter(name, value ?? string.Empty);
        }

        /// <summary>
        /// Returns what SqlHelper.ExecuteNonQuery returns. Retype is turned into a string before
        /// binding, and note2 and has_invoice are not written here.
        /// </summary>
        public int CreateDailyaccount(int Retype, string RetypeName,string Money,string TradingTime,string Accountname,string note)
        {
            string sql = "insert into Dailyaccount (Retype ,RetypeName,Money,TradingTime,Accountname,note,has_rz) VALUES( "
                   + "@Retype,@RetypeName,@Money,@TradingTime,@Accountname,@note,'0') ";
            SqlParameter[] param = new SqlParameter[]
            {
                Param("@Retype", Retype.ToString()),
                Param("@RetypeName", RetypeName),
                Param("@Money", Money),
                Param("@TradingTime", TradingTime),
                Param("@Accountname", Accountname),
                Param("@note", note)
            };
            // Uses the same SqlHelper call and "sqlcon" key as every other method, so changing the
            // connection entry affects all of them.
            int isok = MaiWenKernel.BaseUtils.SqlHelper.ExecuteNonQuery(SysContents.dic_config["sqlcon"], CommandType.Text, sql, param);
            return isok;
        }
        public DataTable getList()
        {
            string sql = "select * from Dailyaccount";
            DataTable dt = MaiWenKernel.BaseUtils.SqlHelper.ExecuteDataset(SysContents.dic_config["sqlcon"], CommandType.Text, sql).Tables[0];
            return dt;
        }
        /// <summary>
        /// Gives an empty table when no row has this id.
        /// </summary>
        public DataTable getoneDaily(string id)
        {
            string sql = "select * from Dailyaccount  where  id=@id";
            DataTable dt = MaiWenKernel.BaseUtils.SqlHelper.ExecuteDataset(SysContents.dic_config["sqlcon"], CommandType.Text, sql, Param("@id", id)).Tables[0];
            return dt;
        }
        /// <summary>
        /// Overwrites every listed column, including note2, for the row with this id. The has_rz
        /// and has_invoice flags are left unchanged.
        /// </summary>
        public int updateDaily(int Retype,string RetypeName, string Money, string TradingTime, string Accountname, string note,string id,string note2)
        {
            string sql = "update Dailyaccount set RetypeName=@RetypeName,Retype=@Retype,Money = @Money ,TradingTime=@TradingTime,Accountname =@Accountname,note=@note,note2=@note2 where id=@id; ";
            SqlParameter[] param = new SqlParameter[]
            {
                Param("@RetypeName", RetypeName),
                Param("@Retype", Retype.ToString()),
                Param("@Money", Money),
                Param("@TradingTime", TradingTime),
                Param("@Accountname", Accountname),
                Param("@note", note),
                Param("@note2", note2),
                Param("@id", id)
            };

            int isok = MaiWenKernel.BaseUtils.SqlHelper.ExecuteNonQuery(SysContents.dic_config["sqlcon"], CommandType.Text, sql, param);
            return isok;
        }
        /// <summary>
        /// 按账户名查询
        /// </summary>
        public DataTable GetoneAccountname(string Accountname)
        {
            // The parameter is wrapped in % on both sides, so this is a substring match. A null or
            // empty name gives '%%', which matches every non-null Accountname, and any % or _
            // typed by the user also works as a wildcard.
            string sql = "select * from   Dailyaccount WHERE Accountname LIKE  '%' + @Accountname + '%'";
            DataTable dt = MaiWenKernel.BaseUtils.SqlHelper.ExecuteDataset(SysContents.dic_config["sqlcon"], CommandType.Text, sql, Param("@Accountname", Accountname)).Tables[0];
            return dt;
        }
        /// <summary>
        /// Sends the table, field list, order, where text and page values to PUB_PAGECHANGE and
        /// returns its first result table. The total row count comes back through RowCount.
        /// </summary>
        public DataTable GetOrderPage(String TableName, String sql_Select, String sqlwhere, String OrderSql, String pageSize, String pageindex, ref Int32 RowCount)
        {
            try
            {
                SqlParameter[] param = new SqlParameter[7];
                param[0] = new SqlParameter("@TableName", SqlDbType.VarChar, 50);
                param[1] = new SqlParameter("@ReFieldsStr", SqlDbType.VarChar, 5000);
                param[2] = new SqlParameter("@OrderString", SqlDbType.VarChar, 200);
                param[3] = new SqlParameter("@WhereString", SqlDbType.VarChar, 500);
                param[4] = new SqlParameter("@PageSize", SqlDbType.Int);
                param[5] = new SqlParameter("@PageIndex", SqlDbType.Int);
                param[6] = new SqlParameter("@TotalRecord", SqlDbType.Int);

                param[0].Value = TableName;
                param[1].Value = sql_Select;
                param[2].Value = OrderSql;
                param[3].Value = sqlwhere;
                // pageSize and pageindex arrive as strings but feed Int parameters, so a
                // non-numeric value fails only when the command runs.
                param[4].Value = pageSize;
                param[5].Value = pageindex;
                param[6].Direction = ParameterDirection.Output;
                // The direction is Output, so this starting value is replaced by whatever the
                // procedure assigns to @TotalRecord.
                param[6].Value = 1;

                DataTable dt = MaiWenKernel.BaseUtils.SqlHelper.ExecuteDataset(SysContents.dic_config["sqlcon"], CommandType.StoredProcedure, "PUB_PAGECHANGE", param).Tables[0];
                // Read only after execution, because the output value is filled in once the
                // procedure has run.
                RowCount = Convert.ToInt32(param[6].Value);

                return dt;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// 计算选中的总和
        /// </summary>
        public DataTable getSum(string sqlwhere)
        {
            // sqlwhere follows "1=1" straight away, so it must be empty or start with " and ...".
            // For example, " and RetypeName='x'" totals that type across all accounts except the
            // one Sum_WZ selects. When no row matches, SUM gives one row whose sumvalue is DBNull.
            string sql = "select sum(Money) as sumvalue from Dailyaccount where 1=1 " + sqlwhere+ " and Accountname!='外账'" ;
            DataTable dt = MaiWenKernel.BaseUtils.SqlHelper.ExecuteDataset(SysContents.dic_config["sqlcon"], CommandType.Text, sql).Tables[0];
            return dt;
        }
        /// <summary>
        /// 计算现金的总和
        /// </summary>
        public DataTable Sum_XJ(string sqlwhere)
        {
            // Like getSum, but limited to a single account name. The caller's fragment comes after
            // the account filter, so it must also start with " and".
            string sql = "select sum(Money) as sumvalue from Dailyaccount where 1=1 and Accountname='现金' " + sqlwhere;
            DataTable dt = MaiWenKernel.BaseUtils.SqlHelper.ExecuteDataset(SysContents.dic_config["sqlcon"], CommandType.Text, sql).Tables[0];
            return dt;
        }
        /// <summary>
        /// 计算网银的总和
        /// </summary>
        public DataTable Sum_WY(string sqlwhere)
        {
            // Same pattern as Sum_XJ, with a different fixed account name.
            string sql = "select sum(Money) as sumvalue from Dailyaccount where 1=1 and Accountname='银行' " + sqlwhere;
            DataTable dt = MaiWenKernel.BaseUtils.SqlHelper.ExecuteDataset(SysContents.dic_config["sqlcon"], CommandType.Text, sql).Tables[0];
            return dt;
        }
        /// <summary>
        /// 计算外账的总和
        /// </summary>
        public DataTable Sum_WZ(string sqlwhere)
        {
            // Totals the same account that getSum leaves out, so getSum plus this value covers
            // every account for the same fragment.
            string sql = "select sum(Money) as sumvalue from Dailyaccount where 1=1 and Accountname='外账' " + sqlwhere;
            DataTable dt = MaiWenKernel.BaseUtils.SqlHelper.ExecuteDataset(SysContents.dic_config["sqlcon"], CommandType.Text, sql).Tables[0];
            return dt;
        }

        /// <summary>
        /// 删除账目
        /// </summary>
        public int DeleteDaily(string id)
        {
            // Returns the ExecuteNonQuery result. An id that matches nothing deletes nothing.
            string sql = "DELETE FROM Dailyaccount where id=@id";
            int isok = MaiWenKernel.BaseUtils.SqlHelper.ExecuteNonQuery(SysContents.dic_config["sqlcon"], CommandType.Text, sql, Param("@id", id));
            return isok;
        }
        /// <summary>
        /// 设置开具发票
        /// </summary>
        public int set_invoice(string id)
        {
            // Sets the flag to 1 no matter what it was before, so calling this again on the same
            // id changes nothing.
            string sql = "UPDATE dbo.Dailyaccount SET has_invoice=1 where id=@id";
            int isok = MaiWenKernel.BaseUtils.SqlHelper.ExecuteNonQuery(SysContents.dic_config["sqlcon"], CommandType.Text, sql, Param("@id", id));
            return isok;
        }
        /// <summary>
        /// 设置入账
        /// </summary>
        public int set_has_rz(string id)
        {
            // Moves a row from the has_rz '0' it was given at insert to 1. This method never
            // clears the flag back to 0.
            string sql = "UPDATE dbo.Dailyaccount SET has_rz=1 where id=@id";
            int isok = MaiWenKernel.BaseUtils.SqlHelper.ExecuteNonQuery(SysContents.dic_config["sqlcon"], CommandType.Text, sql, Param("@id", id));
            return isok;
        }
    }
}
