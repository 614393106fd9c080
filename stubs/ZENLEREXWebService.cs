// Stand-in for the product's web service, which can't be had here. It runs the routines that the window
// calls on account databases kept as DataSet XML files <DataBasesName>.xml in one folder.
using System;
using System.Data;
using System.IO;

namespace ZENLEREX.Win.Common
{
    public class ZENLEREXWebService
    {
        private readonly string _Folder;

        public ZENLEREXWebService(string sFolder)
        {
            _Folder = sFolder;
        }

        /// <summary>
        /// 执行 dsUpLoad 的名称所指的过程；失败时 dsDownLoad 带 Exception 表并返回 false。
        /// </summary>
        public bool Execute(DataSet dsUpLoad, ref DataSet dsDownLoad)
        {
            try
            {
                DataRow operation = dsUpLoad.Tables["OperationData"].Rows[0];
                string sFile = Path.Combine(_Folder, operation["DataBasesName"] + ".xml");
                if (!File.Exists(sFile))
                    throw new Exception("账套 " + operation["DataBasesName"] + " 不存在！");
                DataSet account = new DataSet("Account");
                account.Tables.Add("Users").Columns.AddRange(new[] { new DataColumn("UserCode"), new DataColumn("UserName") });
                account.Tables.Add("Posts").Columns.AddRange(new[] { new DataColumn("PostCode"), new DataColumn("PostName") });
                DataTable pairs = account.Tables.Add("UserPost");
                pairs.Columns.AddRange(new[] { new DataColumn("UserCode"), new DataColumn("PostCode") });
                account.ReadXml(sFile);

                DataTable result = new DataTable("BaseSetDataTable");
                switch (dsUpLoad.DataSetName)
                {
                    case "Gy_UserPost_AllProject":
                        string sPostCode = operation.Table.Columns.Contains("PostCode") ? operation["PostCode"].ToString() : null;
                        result.Columns.AddRange(new[] { new DataColumn("UserCode"), new DataColumn("UserName"), new DataColumn("Flag") });
                        foreach (DataRow user in account.Tables["Users"].Rows)
                            result.Rows.Add(user["UserCode"], user["UserName"], Holds(pairs, user["UserCode"].ToString(), sPostCode) ? 1 : 0);
                        break;
                    case "Gy_UserPost_UserTree":
                        string sUserCode = operation["UserCode"].ToString();
                        result.Columns.AddRange(new[] { new DataColumn("PostCode"), new DataColumn("PostName"), new DataColumn("Flag") });
                        foreach (DataRow post in account.Tables["Posts"].Rows)
                            result.Rows.Add(post["PostCode"], post["PostName"], Holds(pairs, sUserCode, post["PostCode"].ToString()) ? 1 : 0);
                        break;
                    case "Gy_UserPost_SavePrjRight":
                        // UserOrPost 1: Code is a user whose posts are replaced; 0: Code is a post whose users are replaced.
                        string sKey = operation["UserOrPost"].ToString() == "1" ? "UserCode" : "PostCode";
                        foreach (DataRow pair in pairs.Select())
                            if (pair[sKey].ToString() == operation["Code"].ToString())
                                pairs.Rows.Remove(pair);
                        foreach (DataRow row in dsUpLoad.Tables["TreeTable"].Rows)
                            pairs.Rows.Add(row["UserCode"], row["PostCode"]);
                        account.WriteXml(sFile);
                        break;
                    default:
                        throw new Exception("服务器没有过程 " + dsUpLoad.DataSetName + "！");
                }
                dsDownLoad.Tables.Add(result);
                return true;
            }
            catch (Exception ex)
            {
                dsDownLoad = new DataSet();
                DataTable exception = dsDownLoad.Tables.Add("Exception");
                exception.Columns.Add("Message");
                exception.Rows.Add(ex.Message);
                return false;
            }
        }

        private static bool Holds(DataTable pairs, string sUserCode, string sPostCode)
        {
            foreach (DataRow pair in pairs.Rows)
                if (pair["UserCode"].ToString() == sUserCode && pair["PostCode"].ToString() == sPostCode)
                    return true;
            return false;
        }
    }
}
