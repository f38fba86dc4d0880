// Part of the SQL Server stand-in (see ReplacementProvider.cs): runs the T-SQL that SQLite has no statement for.
// Procedures and scalar functions are kept by name with their text in the tables __Procedures and __Functions of
// the file that created them; a function becomes an SQLite function (ScriptFunction) that runs its body. A call
// binds the parameters as variables and runs the body's statements in order (DECLARE, SET, SELECT @v =, IF/ELSE,
// WHILE, BEGIN/END, EXEC, RETURN; every other statement is rewritten by TSql and run by SQLite), collecting each
// SELECT's rows as a result set and the rows the other statements affected.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerReplacement
{
    /// <summary>
    /// Runs T-SQL against an SQLite connection. Run either stores a procedure or function
    /// definition, or splits masked code into a statement tree with Parse and Read. Do then walks
    /// that tree, evaluating conditions and expressions as one-row SELECT queries through Execute
    /// and passing other statements to SQLite. Each procedure call, EXEC of a string or scalar
    /// function call gets a new runner on the same connection and transaction, and all of them add
    /// their rows to one shared result list.
    /// </summary>
    internal sealed class TSqlRunner
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly HashSet<string> Starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "DECLARE", "SET", "IF", "WHILE", "EXEC", "EXECUTE", "RETURN", "BEGIN", "PRINT", "INSERT", "UPDATE",
            "DELETE", "DROP", "CREATE", "TRUNCATE", "ELSE", "END", "SELECT"
        };

        private readonly SqliteConnection connection;
        private readonly SqliteTransaction transaction;
        private readonly ReplacementTransaction replacement;
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private List<string> literals = new List<string>();
        private bool returned;
        private object returnValue;

        public readonly List<DataTable> Results;
        public int Rows;

        public TSqlRunner(SqliteConnection connection, SqliteTransaction transaction, ReplacementTransaction replacement, List<DataTable> results = null)
        {
            this.connection = connection;
            this.transaction = transaction;
            this.replacement = replacement;
            Results = results ?? new List<DataTable>();
        }

        public void Set(string name, object value)
        {
            variables[name.StartsWith("@") ? name : "@" + name] = value == DBNull.Value ? null : TSql.ToSqlite(value);
        }

        /// <summary>
        /// Whether a batch needs this runner: control flow, variables, a procedure call or definition.
        /// </summary>
        public static bool Needed(string batch)
        {
            string code = TSql.Mask(batch, new List<string>()).Trim();
            return Regex.IsMatch(code, @"^(IF|DECLARE|EXEC|EXECUTE|WHILE|SET\s+@|BEGIN(?!\s+TRAN)|(CREATE|ALTER)\s+(PROC(EDURE)?|FUNCTION))\b", Options)
                || Regex.IsMatch(code, @"^[\w\[\].]+\s*;?$");
        }

        public void Run(string batch)
        {
            string code = TSql.Mask(batch, literals = new List<string>()).Trim();
            Match definition = Regex.Match(code, @"^(CREATE|ALTER)\s+(PROC(EDURE)?|FUNCTION)\s+([\w\[\].]+)", Options);
            if (definition.Success)
            {
                string table = definition.Groups[2].Value.ToUpperInvariant() == "FUNCTION" ? "__Functions" : "__Procedures";
                Execute("CREATE TABLE IF NOT EXISTS " + table + " (Name TEXT PRIMARY KEY COLLATE NOCASE, Definition TEXT)", null);
                Execute("INSERT OR REPLACE INTO " + table + " (Name, Definition) VALUES (@name, @definition)",
                    new Dictionary<string, object> { { "@name", Name(definition.Groups[4].Value) }, { "@definition", batch } });
                // A function that is already registered keeps the argument count it was first
                // registered with, so an ALTER FUNCTION that changes its parameters leaves that
                // count as it was here; SQL Server uses the new definition. The body is still
                // looked up anew at each call.
                if (table == "__Functions") ScriptFunction.Register(Name(definition.Groups[4].Value), Function(batch).Groups[3].Value);
                return;
            }
            if (Regex.IsMatch(code, @"^[\w\[\].]+\s*;?$"))
            {
                code = "EXEC " + code;
            }
            Statements(code, 0);
        }

        /// <summary>
        /// Runs the statements of masked code from position on, until its end or a RETURN.
        /// </summary>
        private void Statements(string code, int position)
        {
            while (!returned && Skip(code, ref position) < code.Length)
            {
                Do(Parse(code, ref position));
            }
        }

        /// <summary>
        /// Runs a procedure; named arguments bind by name, the others by position.
        /// </summary>
        public void Call(string procedure, IList<KeyValuePair<string, object>> arguments)
        {
            string definition = Definition("__Procedures", procedure);
            TSqlRunner callee = new TSqlRunner(connection, transaction, replacement, Results);
            string code = TSql.Mask(definition, callee.literals);
            Match head = Regex.Match(code, @"^\s*(CREATE|ALTER)\s+PROC(EDURE)?\s+[\w\[\].]+\s*(.*?)\bAS\b(.*)$", Options);
            string declared = head.Groups[3].Value.Trim();
            if (declared.StartsWith("(") && declared.EndsWith(")")) declared = declared.Substring(1, declared.Length - 2);
            List<string> names = new List<string>();
            foreach (string parameter in Split(declared, ',').Where(p => p.Trim().Length > 0))
            {
                // OUTPUT is matched only so the default value can be read. The callee's final
                // value is never copied back to the caller's variable, unlike SQL Server, where an
                // OUTPUT argument receives it.
                Match match = Regex.Match(parameter.Trim(), @"^(@\w+)\s+.*?(?:=\s*(.*?))?(\s+(OUT|OUTPUT))?$", Options);
                names.Add(match.Groups[1].Value);
                callee.variables[match.Groups[1].Value] = match.Groups[2].Success ? callee.Eval(match.Groups[2].Value) : null;
            }
            int index = 0;
            foreach (KeyValuePair<string, object> argument in arguments)
            {
                string name = argument.Key == null ? (index < names.Count ? names[index++] : null) : (argument.Key.StartsWith("@") ? argument.Key : "@" + argument.Key);
                // Arguments naming a parameter the procedure lacks, and positional arguments
                // beyond its parameters, are dropped here without an error, whereas SQL Server
                // rejects such a call. A positional argument after a named one is also accepted
                // here, unlike SQL Server.
                if (name != null && names.Contains(name, StringComparer.OrdinalIgnoreCase)) callee.Set(name, argument.Value);
            }
            callee.Statements(head.Groups[4].Value, 0);
            Rows += callee.Rows;
        }

        /// <summary>
        /// The text of a procedure or function, looked up in the file and then in the attached ones.
        /// </summary>
        private string Definition(string table, string name)
        {
            List<string> schemas = new List<string>();
            using (SqliteCommand command = new SqliteCommand("PRAGMA database_list", connection, transaction))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read()) schemas.Add(reader.GetString(1));
            }
            foreach (string schema in schemas.Where(s => Scalar("SELECT count(*) FROM [" + s + "].sqlite_master WHERE name = '" + table + "'", null).Equals(1L)))
            {
                string definition = Scalar("SELECT Definition FROM [" + schema + "]." + table + " WHERE Name = @name", new Dictionary<string, object> { { "@name", Name(name) } }) as string;
                if (definition != null) return definition;
            }
            throw new SqliteException("Could not find '" + name + "'.");
        }

        internal static Match Function(string definition)
        {
            return Regex.Match(TSql.Mask(definition, new List<string>()), @"^\s*(CREATE|ALTER)\s+FUNCTION\s+([\w\[\].]+)\s*\((.*?)\)\s*RETURNS\s+.*?\bAS\b(.*)$", Options);
        }

        /// <summary>
        /// Runs a scalar function's body with its parameters bound by position; gives back what RETURN gives.
        /// </summary>
        public object Call(string function, object[] arguments)
        {
            string definition = Definition("__Functions", function);
            string code = TSql.Mask(definition, literals);
            Match head = Function(definition);
            List<string> names = Split(head.Groups[3].Value, ',').Select(p => Regex.Match(p, @"@\w+").Value).ToList();
            for (int i = 0; i < names.Count && i < arguments.Length; i++) Set(names[i], arguments[i]);
            Statements(code, code.Length - head.Groups[4].Value.Length);
            return returnValue;
        }

        /// <summary>
        /// Dropping the schema and brackets makes dbo.Total and [other].[Total] the same entry
        /// here, while SQL Server keeps procedures and functions of different schemas apart.
        /// </summary>
        private static string Name(string name)
        {
            string[] parts = name.Replace("[", "").Replace("]", "").Split('.');
            return parts[parts.Length - 1];
        }

        #region Parsing
        private abstract class Statement { }
        private sealed class Simple : Statement { public string Text; }
        private sealed class Block : Statement { public List<Statement> Body = new List<Statement>(); }
        private sealed class Conditional : Statement { public string Condition; public Statement Then; public Statement Else; public bool Loop; }

        private static int Skip(string code, ref int position)
        {
            while (position < code.Length && (char.IsWhiteSpace(code[position]) || code[position] == ';')) position++;
            return position;
        }

        private static string Word(string code, int position)
        {
            Match match = new Regex(@"\G[^\W\d]\w*").Match(code, position);
            return match.Success ? match.Value.ToUpperInvariant() : "";
        }

        private Statement Parse(string code, ref int position)
        {
            Skip(code, ref position);
            string word = Word(code, position);
            if (word == "BEGIN" && !Regex.IsMatch(code.Substring(position), @"^BEGIN\s+TRAN", Options))
            {
                position += word.Length;
                Block block = new Block();
                while (Skip(code, ref position) < code.Length && Word(code, position) != "END")
                {
                    block.Body.Add(Parse(code, ref position));
                }
                position += 3;
                return block;
            }
            if (word == "IF" || word == "WHILE")
            {
                position += word.Length;
                Conditional conditional = new Conditional { Loop = word == "WHILE" };
                conditional.Condition = Read(code, ref position, "", true);
                conditional.Then = Parse(code, ref position);
                int next = position;
                if (!conditional.Loop && Word(code, Skip(code, ref next)) == "ELSE")
                {
                    position = next + 4;
                    conditional.Else = Parse(code, ref position);
                }
                return conditional;
            }
            return new Simple { Text = Read(code, ref position, word, false) };
        }

        /// <summary>
        /// Reads a statement (or an IF's condition) up to where the next one starts, a semicolon, END or ELSE.
        /// </summary>
        private static string Read(string code, ref int position, string first, bool condition)
        {
            int start = position;
            int depth = 0, cases = 0;
            bool updateSet = first != "UPDATE";
            string previous = "";
            position += first.Length;
            while (position < code.Length)
            {
                char c = code[position];
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == ';' && depth == 0 && !condition) { position++; return code.Substring(start, position - start - 1); }
                else if ((char.IsLetter(c) || c == '_') && (position == 0 || !(char.IsLetterOrDigit(code[position - 1]) || "_@#.[".IndexOf(code[position - 1]) >= 0)))
                {
                    string word = Word(code, position);
                    if (depth == 0)
                    {
                        if (word == "CASE") cases++;
                        else if (word == "END" && cases > 0) cases--;
                        else if (cases == 0 && Starters.Contains(word) && Ends(word, first, previous, condition, ref updateSet)) break;
                    }
                    previous = word;
                    position += word.Length;
                    continue;
                }
                position++;
            }
            return code.Substring(start, position - start);
        }

        private static bool Ends(string word, string first, string previous, bool condition, ref bool updateSet)
        {
            if (condition) return word != "SELECT";
            if (word == "SET" && !updateSet) { updateSet = true; return false; }
            if (word == "SELECT")
            {
                return !(first == "INSERT" || first == "CREATE" || first == "WITH" || previous == "UNION" || previous == "ALL" || previous == "EXCEPT" || previous == "INTERSECT");
            }
            return true;
        }

        private static List<string> Split(string code, char separator)
        {
            List<string> parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < code.Length; i++)
            {
                if (code[i] == '(') depth++;
                else if (code[i] == ')') depth--;
                else if (code[i] == separator && depth == 0) { parts.Add(code.Substring(start, i - start)); start = i + 1; }
            }
            parts.Add(code.Substring(start));
            return parts;
        }
        #endregion

        #region Running
        private void Do(Statement statement)
        {
            if (returned) return;
            Block block = statement as Block;
            Conditional conditional = statement as Conditional;
            if (block != null)
            {
                foreach (Statement inner in block.Body) Do(inner);
            }
            else if (conditional != null && conditional.Loop)
            {
                while (!returned && Truth(conditional.Condition)) Do(conditional.Then);
            }
            else if (conditional != null)
            {
                if (Truth(conditional.Condition)) Do(conditional.Then);
                else if (conditional.Else != null) Do(conditional.Else);
            }
            else
            {
                Run(((Simple)statement).Text.Trim(), true);
            }
        }

        private void Run(string code, bool simple)
        {
            string word = Word(code, 0);
            Match match;
            switch (word)
            {
                // PRINT, COMMIT, ROLLBACK and BEGIN TRAN do nothing here, whereas SQL Server sends
                // the PRINT text as a message and starts, commits or rolls back a transaction for
                // the others.
                case "":
                case "PRINT":
                case "COMMIT":
                case "ROLLBACK":
                case "BEGIN":
                    return;
                // A procedure's RETURN value is kept but never handed back by the procedure Call,
                // and EXEC @status = name does not match the EXEC forms below, whereas in SQL
                // Server a caller can read a procedure's return status that way.
                case "RETURN":
                    match = Regex.Match(code, @"^RETURN\s+(.+)$", Options);
                    if (match.Success) returnValue = Eval(match.Groups[1].Value);
                    returned = true;
                    return;
                case "DECLARE":
                    foreach (string declaration in Split(code.Substring(7), ','))
                    {
                        match = Regex.Match(declaration.Trim(), @"^(@\w+)\s+[^=]*?(?:=\s*(.*))?$", Options);
                        variables[match.Groups[1].Value] = match.Groups[2].Success ? Eval(match.Groups[2].Value) : null;
                    }
                    return;
                case "SET":
                    match = Regex.Match(code, @"^SET\s+(@\w+)\s*=\s*(.*)$", Options);
                    if (match.Success) variables[match.Groups[1].Value] = Eval(match.Groups[2].Value);
                    return;
                case "EXEC":
                case "EXECUTE":
                    match = Regex.Match(code, @"^EXEC(UTE)?\s*\((.*)\)$", Options);
                    if (match.Success)
                    {
                        // EXEC (@sql): the text runs as a batch of its own, giving its rows to this call's caller.
                        TSqlRunner dynamic = new TSqlRunner(connection, transaction, replacement, Results);
                        dynamic.Run(Convert.ToString(Eval(match.Groups[2].Value)));
                        Rows += dynamic.Rows;
                        return;
                    }
                    match = Regex.Match(code, @"^EXEC(UTE)?\s+([\w\[\].]+)\s*(.*)$", Options);
                    List<KeyValuePair<string, object>> arguments = new List<KeyValuePair<string, object>>();
                    foreach (string argument in Split(match.Groups[3].Value, ',').Where(a => a.Trim().Length > 0))
                    {
                        Match named = Regex.Match(argument.Trim(), @"^(@\w+)\s*=\s*(.*)$", Options);
                        arguments.Add(named.Success ? new KeyValuePair<string, object>(named.Groups[1].Value, Eval(named.Groups[2].Value))
                            : new KeyValuePair<string, object>(null, Eval(argument)));
                    }
                    Call(match.Groups[2].Value, arguments);
                    return;
            }
            if (word == "SELECT" && Regex.IsMatch(code, @"^SELECT\s+@\w+\s*=(?!=)", Options))
            {
                Assign(code);
                return;
            }
            Query(code);
        }

        /// <summary>
        /// SELECT @a = x, @b = y FROM ...: each variable takes its value from the last row, as in SQL Server.
        /// </summary>
        private void Assign(string code)
        {
            int depth = 0, end = 6;
            for (; end < code.Length; end++)
            {
                if (code[end] == '(') depth++;
                else if (code[end] == ')') depth--;
                else if (depth == 0 && Word(code, end) == "FROM" && !char.IsLetterOrDigit(code[end - 1])) break;
            }
            List<string> targets = new List<string>();
            List<string> expressions = new List<string>();
            foreach (string item in Split(code.Substring(6, end - 6), ','))
            {
                Match match = Regex.Match(item.Trim(), @"^(@\w+)\s*=\s*(.*)$", Options);
                targets.Add(match.Groups[1].Value);
                expressions.Add(match.Groups[2].Value);
            }
            DataTable table = Execute("SELECT " + string.Join(", ", expressions) + " " + code.Substring(end), variables);
            foreach (DataRow row in table.Rows)
            {
                for (int i = 0; i < targets.Count; i++) variables[targets[i]] = row[i] == DBNull.Value ? null : row[i];
            }
        }

        private object Eval(string expression)
        {
            DataTable table = Execute("SELECT " + expression, variables);
            return table.Rows.Count == 0 || table.Rows[0][0] == DBNull.Value ? null : table.Rows[0][0];
        }

        private bool Truth(string condition)
        {
            return Convert.ToInt64(Eval("CASE WHEN " + condition + " THEN 1 ELSE 0 END")) == 1;
        }

        private void Query(string code)
        {
            DataTable table = Execute(code, variables);
            if (table.Columns.Count > 0) Results.Add(table);
        }

        private object Scalar(string sql, Dictionary<string, object> values)
        {
            DataTable table = Execute(sql, values, false);
            return table.Rows.Count == 0 ? null : table.Rows[0][0];
        }

        /// <summary>
        /// Runs one statement (masked text of this runner), binding the variables it names; gives back its rows as
        /// a table whose column types are those of the values, and counts the rows it changed.
        /// </summary>
        private DataTable Execute(string code, Dictionary<string, object> values, bool translate = true)
        {
            string sql = translate ? TSql.Translate(TSql.Unmask(code, literals)) : code;
            using (SqliteCommand command = new SqliteCommand(sql, connection, transaction))
            {
                if (values != null)
                {
                    foreach (string name in Regex.Matches(code, @"@\w+").Cast<Match>().Select(m => m.Value).Distinct())
                    {
                        object value;
                        values.TryGetValue(name, out value);
                        command.Parameters.Add(new SqliteParameter(name, value ?? DBNull.Value));
                    }
                }
                if (replacement != null && TSql.Writes(sql)) replacement.Wrote();
                ScriptFunction.Use(connection, transaction);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    DataTable table = new DataTable();
                    List<object[]> rows = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        List<Type> types = rows.Select(r => r[i]).Where(v => v != DBNull.Value && v != null).Select(v => v.GetType()).Distinct().ToList();
                        string name = reader.GetName(i);
                        for (int n = 1; table.Columns.Contains(name); n++) name = reader.GetName(i) + n;
                        // Column types come from the values that were read, so a column whose
                        // values are all NULL, or of mixed types, becomes object, whereas SQL
                        // Server reports each column's declared type.
                        table.Columns.Add(name, types.Count == 1 ? types[0] : typeof(object));
                    }
                    foreach (object[] row in rows) table.Rows.Add(row);
                    if (reader.FieldCount == 0 && reader.RecordsAffected > 0) Rows += reader.RecordsAffected;
                    return table;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// A scalar function of the scripts as an SQLite function: a subclass per name, made at run time because SQLite
    /// functions are registered by type; it runs the body through TSqlRunner on the connection of the statement.
    /// </summary>
    public abstract class ScriptFunction : SqliteFunction
    {
        private static readonly HashSet<string> Registered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static ModuleBuilder module;
        [ThreadStatic] private static SqliteConnection connection;
        [ThreadStatic] private static SqliteTransaction transaction;

        internal static void Use(SqliteConnection statementConnection, SqliteTransaction statementTransaction)
        {
            connection = statementConnection;
            transaction = statementTransaction;
        }

        /// <summary>
        /// Registers a function for the connections opened from now on; false when it already was.
        /// </summary>
        internal static bool Register(string name, string parameters)
        {
            lock (Registered)
            {
                if (!Registered.Add(name)) return false;
                if (module == null)
                {
                    module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("ScriptFunctions"), AssemblyBuilderAccess.Run).DefineDynamicModule("ScriptFunctions");
                }
                TypeBuilder type = module.DefineType("Function_" + name, TypeAttributes.Public | TypeAttributes.Class, typeof(ScriptFunction));
                Type attribute = typeof(SqliteFunctionAttribute);
                type.SetCustomAttribute(new CustomAttributeBuilder(attribute.GetConstructor(Type.EmptyTypes), new object[0],
                    new[] { attribute.GetProperty("Name"), attribute.GetProperty("Arguments"), attribute.GetProperty("FuncType") },
                    new object[] { name, Regex.Matches(parameters, "@").Count, FunctionType.Scalar }));
                RegisterFunction(type.CreateType());
                return true;
            }
        }

        /// <summary>
        /// Registers the functions a file holds; true when one was new, as the connection must then be opened again.
        /// </summary>
        internal static bool RegisterStored(SqliteConnection opened)
        {
            bool added = false;
            using (SqliteCommand exists = new SqliteCommand("SELECT count(*) FROM sqlite_master WHERE name = '__Functions'", opened))
            {
                if (Convert.ToInt64(exists.ExecuteScalar()) == 0) return false;
            }
            using (SqliteCommand command = new SqliteCommand("SELECT Name, Definition FROM __Functions", opened))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    added |= Register(reader.GetString(0), TSqlRunner.Function(reader.GetString(1)).Groups[3].Value);
                }
            }
            return added;
        }

        public override object Invoke(object[] args)
        {
            string name = ((SqliteFunctionAttribute)GetType().GetCustomAttributes(typeof(SqliteFunctionAttribute), false)[0]).Name;
            return new TSqlRunner(connection, transaction, null).Call(name, args) ?? DBNull.Value;
        }
    }
}
