// SQL Server stand-in (stubs/SqlServer): turns the T-SQL that Trilobita sends into MariaDB's dialect, one
// rule for each kind of statement a caller sends. Quoted names and string literals are masked while the
// rules run, so no rule touches them; [bracketed] names come back "quoted" (the session runs ANSI_QUOTES).
// What MariaDB can't do as SQL Server does: its DDL commits at once, so when one of CommitTableChange's
// statements fails, the rollback can't undo the ones that ran before it. A timestamp column is plain
// binary(8), not a row version the server fills, and sp_columns' LENGTH of a type without a length is
// its precision, not its size in bytes.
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

        /// <summary>
        /// SQL Server's column types and the MariaDB types that hold the same values. Each column the stand-in
        /// creates or alters carries its SQL Server type name as its comment, which sp_columns reads back.
        /// </summary>
        internal static readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "bigint", "bigint" }, { "binary", "binary" }, { "bit", "tinyint(1)" }, { "char", "char" },
            { "datetime", "datetime(3)" }, { "decimal", "decimal(18,0)" }, { "float", "double" }, { "image", "longblob" },
            { "int", "int" }, { "money", "decimal(19,4)" }, { "nchar", "char" }, { "ntext", "longtext" },
            { "numeric", "decimal(18,0)" }, { "nvarchar", "varchar" }, { "real", "float" }, { "smalldatetime", "datetime" },
            { "smallint", "smallint" }, { "smallmoney", "decimal(10,4)" }, { "text", "longtext" }, { "timestamp", "binary(8)" },
            { "tinyint", "tinyint unsigned" }, { "varbinary", "varbinary" }, { "varchar", "varchar" }, { "uniqueidentifier", "char(36)" },
        };

        /// <summary>The catalog procedures GetDbStruct calls, as queries on the table named @Trilobita_Table.</summary>
        private static readonly Dictionary<string, string> Procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "sp_pkeys", "select COLUMN_NAME from information_schema.KEY_COLUMN_USAGE where TABLE_SCHEMA = database() and TABLE_NAME = @Trilobita_Table and CONSTRAINT_NAME = 'PRIMARY' order by ORDINAL_POSITION" },
            { "sp_columns", "select COLUMN_NAME, concat(if(COLUMN_COMMENT = '', DATA_TYPE, COLUMN_COMMENT), if(EXTRA like '%auto_increment%', ' identity', '')) as TYPE_NAME, coalesce(CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, 0) as LENGTH, IS_NULLABLE from information_schema.COLUMNS where TABLE_SCHEMA = database() and TABLE_NAME = @Trilobita_Table order by ORDINAL_POSITION" },
            { "sp_fkeys", "select CONSTRAINT_NAME as FK_NAME, TABLE_NAME as FKTABLE_NAME, REFERENCED_COLUMN_NAME as PKCOLUMN_NAME, COLUMN_NAME as FKCOLUMN_NAME from information_schema.KEY_COLUMN_USAGE where TABLE_SCHEMA = database() and REFERENCED_TABLE_SCHEMA = database() and REFERENCED_TABLE_NAME = @Trilobita_Table order by CONSTRAINT_NAME, ORDINAL_POSITION" },
        };

        /// <summary>Asks whether @Name is a constraint of @Table other than its primary key.</summary>
        internal const string ConstraintQuery = "select count(*) from information_schema.TABLE_CONSTRAINTS where TABLE_SCHEMA = database() and TABLE_NAME = @Table and CONSTRAINT_NAME = @Name";

        /// <summary>Asks for @Table's identity (auto-increment) column.</summary>
        internal const string IdentityQuery = "select COLUMN_NAME from information_schema.COLUMNS where TABLE_SCHEMA = database() and TABLE_NAME = @Table and EXTRA like '%auto_increment%'";

        private static readonly Regex Comments = new Regex(@"\G(--[^\n]*|/\*.*?\*/)", RegexOptions.Singleline);

        /// <summary>
        /// The MariaDB text of a T-SQL command. AValues holds its parameters (and takes any the text needs);
        /// ALookup(query, table, name) runs one of the catalog queries above.
        /// </summary>
        public static string Translate(string ASql, IDictionary<string, object> AValues, Func<string, string, string, object> ALookup)
        {
            List<string> Tokens = new List<string>();
            List<string> Raw = new List<string>();
            string Sql = Mask(ASql, Tokens, Raw).Trim();
            Match M;

            // GetTabels: the user tables.
            M = Regex.Match(Sql, @"^select\s+name\s+from\s+sysobjects\s+where\s+type\s*=\s*(" + Name + ")$", Options);
            if (M.Success && Raw[Index(M.Groups[1])] == "U")
                return "select TABLE_NAME as name from information_schema.TABLES where TABLE_SCHEMA = database() and TABLE_TYPE = 'BASE TABLE'";

            // GetDbStruct: exec sp_pkeys|sp_columns|sp_fkeys "T".
            M = Regex.Match(Sql, @"^exec(ute)?\s+(sp_pkeys|sp_columns|sp_fkeys)\s+(" + Name + ")$", Options);
            if (M.Success)
            {
                AValues["@Trilobita_Table"] = Raw[Index(M.Groups[3])];
                return Procedures[M.Groups[2].Value];
            }

            // UpdateTabelName: EXEC sp_rename @OldName,@NewName.
            M = Regex.Match(Sql, @"^exec(ute)?\s+sp_rename\s+(@\w+)\s*,\s*(@\w+)$", Options);
            if (M.Success)
                return "rename table " + Quote(AValues[M.Groups[2].Value].ToString()) + " to " + Quote(AValues[M.Groups[3].Value].ToString());

            // CommitTableChange: EXECUTE sp_rename 'T.C', 'N', 'COLUMN'.
            M = Regex.Match(Sql, @"^exec(ute)?\s+sp_rename\s+(" + Name + @")\s*,\s*(" + Name + @")\s*,\s*(" + Name + ")$", Options);
            if (M.Success && Raw[Index(M.Groups[4])].ToUpper() == "COLUMN")
            {
                string Old = Raw[Index(M.Groups[2])];
                int Dot = Old.IndexOf('.');
                return "alter table " + Quote(Old.Substring(0, Dot)) + " rename column " + Quote(Old.Substring(Dot + 1)) + " to " + Quote(Raw[Index(M.Groups[3])]);
            }

            // Deletor sends "delete T where ...": T-SQL's FROM is optional, MariaDB's is not.
            Sql = Regex.Replace(Sql, @"^delete\s+(?!from\b)", "delete from ", Options);

            // Creator reads the new identity with SCOPE_IDENTITY(): MariaDB's LAST_INSERT_ID().
            Sql = Regex.Replace(Sql, @"^select\s+scope_identity\s*\(\s*\)$", "select last_insert_id()", Options);

            M = Regex.Match(Sql, @"^alter\s+table\s+(" + Name + ")", Options);
            if (M.Success)
                Sql = AlterTable(Sql, Raw[Index(M.Groups[1])], Raw, ALookup);

            if (Regex.IsMatch(Sql, @"^(create|alter)\s+table\b", Options))
            {
                Sql = Regex.Replace(Sql, @"\s+(non)?clustered\b", "", Options);
                Sql = Regex.Replace(Sql, @"\s+on\s+(" + Name + @")\s*$", delegate (Match On) { return Raw[Index(On.Groups[1])].ToUpper() == "PRIMARY" ? "" : On.Value; }, Options);
                Sql = Regex.Replace(Sql, @"\bidentity\s*\(\s*\d+\s*,\s*\d+\s*\)", "AUTO_INCREMENT", Options);
                Sql = Regex.Replace(Sql, "(" + Name + @"\s+)([a-z]+)(\s*\(\s*\d+\s*(,\s*\d+\s*)?\))?", delegate (Match Col)
                {
                    string MariaType;
                    if (!Types.TryGetValue(Col.Groups[2].Value, out MariaType))
                        return Col.Value;
                    if (Col.Groups[3].Success)
                        MariaType = MariaType.Split('(')[0] + Col.Groups[3].Value;
                    return Col.Groups[1].Value + MariaType + " COMMENT '" + Col.Groups[2].Value.ToLower() + "'";
                }, Options);
            }
            return Unmask(Sql, Tokens);
        }

        /// <summary>ALTER TABLE's T-SQL forms that MariaDB writes otherwise.</summary>
        private static string AlterTable(string ASql, string ATable, List<string> ARaw, Func<string, string, string, object> ALookup)
        {
            Match M;

            // SetPrimaryKey drops "PK_T" by name; MariaDB's primary key has none, and its identity column
            // must stay keyed while the key is replaced.
            M = Regex.Match(ASql, @"\sdrop\s+constraint\s+(" + Name + ")$", Options);
            if (M.Success && Convert.ToInt32(ALookup(ConstraintQuery, ATable, ARaw[Index(M.Groups[1])])) == 0)
            {
                string Identity = ALookup(IdentityQuery, ATable, null) as string;
                return ASql.Substring(0, M.Index) + " drop primary key" + (Identity == null ? "" : ", add index if not exists " + Quote(ATable + "_identity") + " (" + Quote(Identity) + ")");
            }

            // CommitTableChange: "alter column" is MariaDB's "modify column", which keeps no identity by itself.
            M = Regex.Match(ASql, @"\salter\s+column\s*(" + Name + ")", Options);
            if (M.Success)
                return ASql.Substring(0, M.Index) + " modify column " + M.Groups[1].Value + ASql.Substring(M.Index + M.Length)
                    + (string.Equals(ALookup(IdentityQuery, ATable, null) as string, ARaw[Index(M.Groups[1])], StringComparison.OrdinalIgnoreCase) ? " AUTO_INCREMENT" : "");

            // An added identity column is keyed, as MariaDB needs.
            M = Regex.Match(ASql, @"\sadd\s+(" + Name + @")\s.*\bidentity\s*\(", Options);
            if (M.Success)
                return ASql + ", add index (" + M.Groups[1].Value + ")";

            // SetFKey: WITH NOCHECK leaves the existing rows unchecked.
            M = Regex.Match(ASql, @"\s+with\s+nocheck\s+", Options);
            if (M.Success)
                return "set foreign_key_checks = 0; " + ASql.Remove(M.Index, M.Length).Insert(M.Index, " ") + "; set foreign_key_checks = 1";
            return ASql;
        }

        private static int Index(Group AMark)
        {
            return int.Parse(AMark.Value.Substring(1, AMark.Value.Length - 2));
        }

        /// <summary>Drops comments and replaces each string literal (its backslashes doubled: to MariaDB they escape) and quoted or bracketed name with a mark, kept in ATokens.</summary>
        private static string Mask(string ASql, List<string> ATokens, List<string> ARaw)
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
                ARaw.Add(Inner.ToString());
                ATokens.Add(C == '\'' ? "'" + Inner.ToString().Replace("\\", "\\\\").Replace("'", "''") + "'" : Quote(Inner.ToString()));
                Result.Append('\x01').Append(ATokens.Count - 1).Append('\x02');
                Index = End;
            }
            return Result.ToString();
        }

        private static string Unmask(string ASql, List<string> ATokens)
        {
            return Regex.Replace(ASql, Name, delegate (Match M) { return ATokens[Index(M)]; });
        }

        internal static string Quote(string AName)
        {
            return "\"" + AName.Replace("\"", "\"\"") + "\"";
        }
    }
}
