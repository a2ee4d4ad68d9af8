// SQL Server stand-in (stubs/SqlServer): turns the T-SQL that Trilobita sends into MariaDB's dialect, one
// rule for each kind of statement a caller sends. Quoted names and string literals are masked while the
// rules run, so no rule touches them; [bracketed] names come back "quoted" (the session runs ANSI_QUOTES).
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlClient
{
    internal static class TSql
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        /// <summary>A quoted name or string literal, masked as \x01index\x02.</summary>
        private const string Name = "\x01\\d+\x02";

        /// <summary>SQL Server's column types and the MariaDB types that hold the same values.</summary>
        internal static readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "image", "longblob" }, { "text", "longtext" }, { "ntext", "longtext" },
            { "nvarchar", "varchar" }, { "nchar", "char" }, { "float", "double" }, { "real", "float" },
            { "money", "decimal(19,4)" }, { "smallmoney", "decimal(10,4)" }, { "datetime", "datetime(3)" },
            { "smalldatetime", "datetime" }, { "tinyint", "tinyint unsigned" }, { "bit", "tinyint(1)" },
            { "uniqueidentifier", "char(36)" }, { "timestamp", "binary(8)" },
        };

        private static readonly Regex Comments = new Regex(@"\G(--[^\n]*|/\*.*?\*/)", RegexOptions.Singleline);

        public static string Translate(string ASql, IDictionary<string, object> AValues)
        {
            List<string> Tokens = new List<string>();
            string Sql = Mask(ASql, Tokens);

            // Deletor sends "delete T where ...": T-SQL's FROM is optional, MariaDB's is not.
            Sql = Regex.Replace(Sql, @"^\s*delete\s+(?!from\b)", "delete from ", Options);

            if (Regex.IsMatch(Sql, @"^\s*(create|alter)\s+table\b", Options))
            {
                Sql = Regex.Replace(Sql, @"\bidentity\s*\(\s*\d+\s*,\s*\d+\s*\)", "AUTO_INCREMENT", Options);
                Sql = Regex.Replace(Sql, "(" + Name + @"\s+)([a-z]+)\b", delegate (Match M)
                {
                    string MariaType;
                    return M.Groups[1].Value + (Types.TryGetValue(M.Groups[2].Value, out MariaType) ? MariaType : M.Groups[2].Value);
                }, Options);
            }
            return Unmask(Sql, Tokens);
        }

        /// <summary>Drops comments and replaces each string literal (its backslashes doubled: to MariaDB they escape) and quoted or bracketed name with a mark, kept in ATokens.</summary>
        private static string Mask(string ASql, List<string> ATokens)
        {
            StringBuilder Result = new StringBuilder();
            for (int Index = 0; Index < ASql.Length; Index++)
            {
                char C = ASql[Index];
                char Close = C == '[' ? ']' : C;
                Match Comment = Comments.Match(ASql, Index);
                if (Comment.Success)
                {
                    Index += Comment.Length - 1;
                    continue;
                }
                if (C != '\'' && C != '"' && C != '[')
                {
                    Result.Append(C);
                    continue;
                }
                StringBuilder Inner = new StringBuilder();
                int End = Index + 1;
                for (; End < ASql.Length; End++)
                {
                    if (ASql[End] == Close)
                    {
                        if (End + 1 < ASql.Length && ASql[End + 1] == Close) End++;
                        else break;
                    }
                    Inner.Append(ASql[End]);
                }
                ATokens.Add(C == '\'' ? "'" + Inner.ToString().Replace("\\", "\\\\").Replace("'", "''") + "'" : Quote(Inner.ToString()));
                Result.Append('\x01').Append(ATokens.Count - 1).Append('\x02');
                Index = End;
            }
            return Result.ToString();
        }

        private static string Unmask(string ASql, List<string> ATokens)
        {
            return Regex.Replace(ASql, Name, delegate (Match M) { return ATokens[int.Parse(M.Value.Substring(1, M.Value.Length - 2))]; });
        }

        internal static string Quote(string AName)
        {
            return "\"" + AName.Replace("\"", "\"\"") + "\"";
        }
    }
}
