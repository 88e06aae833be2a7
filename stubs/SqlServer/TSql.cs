// Part of the SQL Server stand-in (stubs/SqlServer), not SQL Server: see Program.cs.
using System.Text;
using System.Text.RegularExpressions;

// The T-SQL that Banco writes, turned into PostgreSQL: [name] and as 'Alias' quoted, like as ilike,
// convert(varchar, as dbo.convert_varchar(, top N as limit N, a leading ;with, exec as call, the
// view name of information_schema.columns compared without case; string literals are left alone.
// isnull, getdate, + between strings and bit = 1/0 are functions and operators of db/banco.sql. Values are never inlined: they stay @name parameters.
static class TSql
{
    static readonly Regex Top = new(@"\G\s+top\s+(\d+)\b", RegexOptions.IgnoreCase);
    static readonly Regex ConvertVarchar = new(@"\G\s*\(\s*varchar\s*,", RegexOptions.IgnoreCase);
    static readonly Regex Exec = new(@"^\s*exec\s+([^\s(]+)\s*(.*?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    static readonly Regex TableName = new(@"\btable_name\s*=\s*('(?:[^']|'')*')", RegexOptions.IgnoreCase);

    // Index just past the quoted item ('...' or [...]) that starts at i.
    static int SkipQuoted(string s, int i)
    {
        char close = s[i] == '[' ? ']' : s[i];
        for (int j = i + 1; j < s.Length; j++)
            if (s[j] == close)
            {
                if (j + 1 < s.Length && s[j + 1] == close) j++;
                else return j + 1;
            }
        return s.Length;
    }

    // Statements of a batch, split at semicolons outside quotes; empty ones (";with") are dropped.
    public static List<string> Split(string s)
    {
        var list = new List<string>();
        int start = 0;
        for (int i = 0; i <= s.Length; i++)
        {
            if (i < s.Length && s[i] is '\'' or '[') { i = SkipQuoted(s, i) - 1; continue; }
            if (i < s.Length && s[i] != ';') continue;
            if (s[start..i].Trim() is { Length: > 0 } stmt) list.Add(stmt);
            start = i + 1;
        }
        return list;
    }

    // One statement: [name] -> "name", as 'Alias' -> as "Alias", like -> ilike,
    // convert(varchar, -> dbo.convert_varchar(, select top N ... -> select ... limit N (at the end of
    // the enclosing parentheses or statement), exec proc @a,@b -> call proc(@a,@b), and
    // information_schema's table_name = 'x' compared without regard to case.
    public static string Rewrite(string s)
    {
        var o = new StringBuilder(s.Length + 16);
        var limits = new Stack<(int Depth, string N)>();
        int depth = 0;
        string word = null; // last word, while only blanks follow it
        for (int i = 0; i < s.Length;)
        {
            char c = s[i];
            if (c is '\'' or '[')
            {
                int j = SkipQuoted(s, i);
                string body = s[(i + 1)..Math.Max(i + 1, j - 1)];
                if (c == '[') o.Append('"').Append(body.Replace("]]", "]").Replace("\"", "\"\"")).Append('"');
                else if (c == '\'' && word == "as") o.Append('"').Append(body.Replace("''", "'").Replace("\"", "\"\"")).Append('"');
                else o.Append(s, i, j - i);
                i = j; word = null;
                continue;
            }
            if (char.IsLetter(c) || c is '_' or '@')
            {
                int j = i + 1;
                while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] is '_' or '$')) j++;
                string w = s[i..j], lw = w.ToLowerInvariant();
                Match m;
                if (lw == "like") o.Append("ilike");
                else if (lw == "select" && (m = Top.Match(s, j)).Success) { o.Append(w); limits.Push((depth, m.Groups[1].Value)); j += m.Length; }
                else if (lw == "convert" && (m = ConvertVarchar.Match(s, j)).Success) { o.Append("dbo.convert_varchar("); depth++; j += m.Length; }
                else o.Append(w);
                word = lw; i = j;
                continue;
            }
            if (c == '(') depth++;
            else if (c == ')')
            {
                if (limits.Count > 0 && limits.Peek().Depth == depth) o.Append(" limit ").Append(limits.Pop().N);
                depth--;
            }
            if (!char.IsWhiteSpace(c)) word = null;
            o.Append(c); i++;
        }
        while (limits.Count > 0) o.Append(" limit ").Append(limits.Pop().N);
        string r = o.ToString();
        if (r.Contains("information_schema.columns", StringComparison.OrdinalIgnoreCase))
            r = TableName.Replace(r, "lower(table_name) = lower($1)");
        var e = Exec.Match(r);
        return e.Success ? $"call {e.Groups[1].Value}({e.Groups[2].Value})" : r;
    }

    // PostgreSQL folds unquoted aliases to lower case: give back the spelling that the statement
    // (as the program wrote it) gives the name: its alias "as Name" if any, else its first
    // whole-word occurrence.
    public static string ColumnName(string name, string statement)
    {
        if (name != name.ToLowerInvariant()) return name;
        string word = $@"(?<![\w@]){Regex.Escape(name)}(?!\w)";
        var m = Regex.Match(statement, $@"(?<=\bas\s+){word}", RegexOptions.IgnoreCase);
        if (!m.Success) m = Regex.Match(statement, word, RegexOptions.IgnoreCase);
        return m.Success ? m.Value : name;
    }
}
