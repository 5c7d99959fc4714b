/*
 * Runs a spreadsheet import for a user whose school and person IDs come from the app settings. It
 * prints every check message and, if the import passed, the loaded count, then prints one page of
 * enquiries. The exit code is 0 when the import passed, 2 when it did not, and 1 for a wrong
 * argument count.
 */
using System;
using System.Configuration;
using System.Data;
using DALMERO.BLL.ETCL;
using DALMERO.BLL.Module;
using DALMERO.Infrastructure.Utility.ETCL;
using WS.Utility;

namespace DALMERO.Example
{
    /// <summary>
    /// Stands where a web page would: imports an enquiry sheet, then lists the enquiries for sales.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: mono Example.exe <enquiries.xlsx>");
                return 1;
            }
            WSUserInfo user = new WSUserInfo
            {
                SchoolID = ConfigurationManager.AppSettings["SchoolID"],
                PersonID = ConfigurationManager.AppSettings["PersonID"]
            };

            CheckResult[] results;
            int count;
            bool passed = new ConsultETCL(user).Process(args[0], out results, out count);
            foreach (CheckResult result in results)
            {
                // Schema-level results carry no data item, so only their message is printed; the
                // rest are prefixed with sheet name and row index.
                Console.WriteLine(result.CheckedDataItem == null ? result.Message
                    : string.Format("{0} row {1}: {2}", result.CheckedDataItem.SheetName, result.CheckedDataItem.RowIndex, result.Message));
            }
            if (passed)
            {
                Console.WriteLine("loaded: " + count);
            }

            DataSet ds = new ConsultBLL(user).GetConsultListForSale("", "", "", 0, 20, "全部咨询", "", "");
            // The second table is read as the total count in its first cell, and the first table
            // holds the rows printed below.
            Console.WriteLine("enquiries: " + ds.Tables[1].Rows[0][0]);
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                Console.WriteLine(string.Join("\t", row["OrderNo"], row["StudentName"], row["ParentTel"], row["ChannelName"], row["ListCourseName"], row["Birthday"]));
            }
            return passed ? 0 : 2;
        }
    }
}
