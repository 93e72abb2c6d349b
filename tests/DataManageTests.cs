/*
 * Integration tests for data_Retype and data_DailyManage, run against a server process that the
 * static constructor starts once on a free loopback port before any test runs. All tests share
 * that one process, and nothing here deletes rows between tests. Each test therefore creates its
 * own rows under names used nowhere else, using NewRetype or NewDaily, and reads them back by
 * those names.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Account2022.DataManage;
using MaiWenKernel;
using Xunit;

public class DataManageTests
{
    private readonly data_Retype retype = new data_Retype();
    private readonly data_DailyManage daily = new data_DailyManage();

    static DataManageTests()
    {
        // Binding port 0 makes the OS pick a free port. Stopping the listener releases that port
        // so the server process can bind it.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Process server = Process.Start(new ProcessStartInfo("dotnet", "SqlServer.dll " + port + " schema.sql") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true });
        // Blocks until the server writes its first line, which it prints only after it starts
        // listening, so no test connects too early.
        server.StandardOutput.ReadLine();
        // Kills the server when the test process exits so that it does not outlive the run.
        AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Kill();
        SysContents.dic_config["sqlcon"] = "Data Source=127.0.0.1," + port + ";User ID=sa;Password=any";
    }

    private string NewRetype(string Rename)
    {
        Assert.Equal(1, retype.CrateRetype("2", Rename));
        // DataTable.Select returns the first row whose Rename matches, so each caller needs a name
        // that no other test uses.
        return retype.getList().Select("Rename='" + Rename + "'")[0]["id"].ToString();
    }

    private string NewDaily(string RetypeName, string Money, string Accountname, string note = "")
    {
        Assert.Equal(1, daily.CreateDailyaccount(3, RetypeName, Money, "2022-05-01", Accountname, note));
        // Looks the row up by RetypeName, so callers give each entry its own RetypeName unless
        // they ignore the returned id.
        return daily.getList().Select("RetypeName='" + RetypeName + "'")[0]["id"].ToString();
    }

    [Fact]
    public void CrateRetype_And_GetList_And_GetTable()
    {
        int id = int.Parse(NewRetype("列表"));
        Assert.Equal(new object[] { id, 2, "列表" }, retype.getList().Select("id=" + id)[0].ItemArray);
        Assert.Equal(new object[] { 2, "列表" }, retype.GetTable().Select("Rename='列表'")[0].ItemArray);
    }

    [Fact]
    public void GetoneAccount_And_UpdateAccount()
    {
        string id = NewRetype("修改前");
        Assert.Equal(1, retype.updateAccount(5, "修改后", int.Parse(id)));
        Assert.Equal(new object[] { int.Parse(id), 5, "修改后" }, Assert.Single(retype.GetoneAccount(id).Select()).ItemArray);
    }

    [Fact]
    public void DeleteRetype()
    {
        string id = NewRetype("删除");
        Assert.Equal(1, retype.DeleteRetype(id));
        Assert.Empty(retype.GetoneAccount(id).Rows);
    }

    [Fact]
    public void CreateDailyaccount_And_GetoneDaily_NullNoteIsEmpty()
    {
        string id = NewDaily("记账", "12.5", "现金", null);
        // [1..] skips the generated id. A null note comes back as "", the column after it as
        // DBNull, and the last two columns as 0.
        Assert.Equal(new object[] { 3, "记账", 12.5, "2022-05-01", "现金", "", DBNull.Value, 0, 0 }, Assert.Single(daily.getoneDaily(id).Select()).ItemArray[1..]);
    }

    [Fact]
    public void UpdateDaily()
    {
        string id = NewDaily("编辑前", "3", "现金");
        // The id is the seventh argument; "n2" lands in the column after the note.
        Assert.Equal(1, daily.updateDaily(4, "编辑后", "30", "2022-06-01", "银行", "n1", id, "n2"));
        Assert.Equal(new object[] { 4, "编辑后", 30, "2022-06-01", "银行", "n1", "n2", 0, 0 }, daily.getoneDaily(id).Rows[0].ItemArray[1..]);
    }

    [Fact]
    public void GetoneAccountname_FindsAnyPart_AndNothingElse()
    {
        NewDaily("搜索", "1", "搜索账户甲");
        NewDaily("其他", "1", "其他账户");
        // Matching is by substring: "账户甲" finds "搜索账户甲" but not "其他账户".
        Assert.Equal("搜索", Assert.Single(daily.GetoneAccountname("账户甲").Select())["RetypeName"]);
    }

    [Fact]
    public void GetOrderPage_ReturnsOnePage_AndRowCount()
    {
        for (int i = 1; i <= 5; i++)
            NewDaily("分页" + i, i.ToString(), "分页账户");
        int rowCount = 0;
        // Money 1 to 5 filtered by Money > 1 leaves 5, 4, 3, 2, so rowCount is 4. Sorted
        // descending in pages of 2, page 2 holds 3 and 2, which are 分页3 and 分页2.
        DataTable dt = daily.GetOrderPage("Dailyaccount", "RetypeName, Money", "Accountname = '分页账户' and Money > 1", "Money desc", "2", "2", ref rowCount);
        Assert.Equal(4, rowCount);
        Assert.Equal(new[] { "分页3", "分页2" }, new[] { dt.Rows[0][0], dt.Rows[1][0] });
        Assert.Equal(2, dt.Rows.Count);
        // An error in the WHERE text reaches the caller as a SqlException.
        Assert.Throws<SqlException>(() => daily.GetOrderPage("Dailyaccount", "*", "nosuchcolumn = 1", "id", "2", "1", ref rowCount));
    }

    [Fact]
    public void Sums_AddOwnAccounts_AndNarrowBySqlwhere()
    {
        NewDaily("合计", "10.5", "现金");
        NewDaily("合计", "200", "银行");
        NewDaily("合计", "3000", "外账");
        NewDaily("合计", "40000", "其他");
        string sqlwhere = " and RetypeName='合计'";
        // 10.5 + 200 + 3000 + 40000 = 40210.5; the other three totals each pick up only one
        // account's entry.
        Assert.Equal(40210.5, daily.getSum(sqlwhere).Rows[0][0]);
        Assert.Equal(10.5, daily.Sum_XJ(sqlwhere).Rows[0][0]);
        Assert.Equal(200, daily.Sum_WY(sqlwhere).Rows[0][0]);
        Assert.Equal(3000, daily.Sum_WZ(sqlwhere).Rows[0][0]);
    }

    [Fact]
    public void DeleteDaily()
    {
        string id = NewDaily("删除账目", "1", "现金");
        Assert.Equal(1, daily.DeleteDaily(id));
        Assert.Empty(daily.getoneDaily(id).Rows);
    }

    [Fact]
    public void SetInvoice_And_SetHasRz()
    {
        string id = NewDaily("标记", "1", "现金");
        Assert.Equal(1, daily.set_invoice(id));
        // [8..] are the last two columns: set_invoice turns the second to 1, then set_has_rz turns
        // the first to 1.
        Assert.Equal(new object[] { 0, 1 }, daily.getoneDaily(id).Rows[0].ItemArray[8..]);
        Assert.Equal(1, daily.set_has_rz(id));
        Assert.Equal(new object[] { 1, 1 }, daily.getoneDaily(id).Rows[0].ItemArray[8..]);
    }
}
