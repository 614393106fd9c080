/*
 * Sets the shared message title and a web service built from the program's base directory, then
 * runs Gy_UserPost until it closes.
 */
using System;
using System.Windows.Forms;
using ZENLEREX.Win.Common;

namespace ZENLEREX.Client.Gy
{
    static class Program
    {
        /// <summary>
        /// 打开用户拥有岗位窗口；参数是账套名，缺省为样例账套 Sample。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            StaticVariable.MessageBoxTitle = "系统提示";
            StaticVariable.sZENLEREXWebService = new ZENLEREXWebService(AppDomain.CurrentDomain.BaseDirectory);
            Gy_UserPost form = new Gy_UserPost();
            // Only the first argument is used; with none, the account Sample is opened.
            form.DataBasesName = args.Length > 0 ? args[0] : "Sample";
            Application.Run(form);
        }
    }
}
