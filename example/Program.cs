/*
 * Runs a demonstration against the server named by the first command-line argument, which is
 * stored under "sqlcon" before any data object is created. It adds two 往来账户 types and three
 * entries, then prints the types, the entries, page 1 of the Retype = 1 entries, the row count and
 * four totals. Finally it looks up the entry whose Accountname contains 银, calls set_invoice and
 * set_has_rz on it, and prints it again.
 */
using System;
using System.Data;
using Account2022.DataManage;
using MaiWenKernel;

// 用法: dotnet run --project example -- "Data Source=127.0.0.1,14330;User ID=sa;Password=any"
SysContents.dic_config["sqlcon"] = args[0];
data_Retype retype = new data_Retype();
retype.CrateRetype("1", "收入");
retype.CrateRetype("2", "支出");
Print("往来账户", retype.GetTable());

data_DailyManage daily = new data_DailyManage();
daily.CreateDailyaccount(1, "收入", "120.50", "2022-05-01", "现金", "零售");
daily.CreateDailyaccount(1, "收入", "800", "2022-05-02", "银行", null);
daily.CreateDailyaccount(2, "支出", "-300", "2022-05-03", "外账", "房租");
Print("账目", daily.getList());

int rowCount = 0;
Print("第 1 页, 每页 2 行", daily.GetOrderPage("Dailyaccount", "id, Money, Accountname", "Retype = 1", "id", "2", "1", ref rowCount));
Console.WriteLine("rowCount: " + rowCount);
// An empty string passes no extra condition to the totals; the tests pass conditions in the form "
// and …".
Console.WriteLine("合计 (不含外账): " + daily.getSum("").Rows[0][0] + ", 现金: " + daily.Sum_XJ("").Rows[0][0]
    + ", 银行: " + daily.Sum_WY("").Rows[0][0] + ", 外账: " + daily.Sum_WZ("").Rows[0][0]);

// Rows[0] throws IndexOutOfRangeException if no Accountname contains 银.
string id = daily.GetoneAccountname("银").Rows[0]["id"].ToString();
daily.set_invoice(id);
daily.set_has_rz(id);
Print("已开票并入账", daily.getoneDaily(id));

static void Print(string title, DataTable dt)
{
    Console.WriteLine("== " + title);
    foreach (DataRow row in dt.Rows)
        Console.WriteLine(string.Join(" | ", row.ItemArray));
}
