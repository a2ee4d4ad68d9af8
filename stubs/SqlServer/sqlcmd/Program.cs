// SQL Server stand-in (stubs/SqlServer): sqlcmd with only the options -S server -d database -U user
// -P password -i file. It runs the T-SQL script file batch by batch (split on GO lines) through the
// stand-in's SqlClient classes, so the script is translated as the project's own SQL is.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;

static class SqlCmd
{
    static int Main(string[] AArgs)
    {
        Dictionary<string, string> Options = new Dictionary<string, string>();
        for (int Index = 0; Index + 1 < AArgs.Length; Index += 2)
            Options[AArgs[Index]] = AArgs[Index + 1];
        foreach (string Option in new string[] { "-S", "-d", "-U", "-P", "-i" })
        {
            if (!Options.ContainsKey(Option))
            {
                Console.Error.WriteLine("usage: sqlcmd -S server -d database -U user -P password -i file");
                return 2;
            }
        }
        try
        {
            using (SqlConnection Conn = new SqlConnection("Data Source=" + Options["-S"] + ";Initial Catalog=" + Options["-d"] + ";User ID=" + Options["-U"] + ";Password=" + Options["-P"]))
            {
                Conn.Open();
                foreach (string Batch in Regex.Split(File.ReadAllText(Options["-i"]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (Batch.Trim() != "")
                        new SqlCommand(Batch, Conn).ExecuteNonQuery();
                }
            }
            return 0;
        }
        catch (Exception Ex)
        {
            Console.Error.WriteLine("sqlcmd: " + Ex.Message);
            return 1;
        }
    }
}
