// Stand-in for the Welririx framework's core (results, conversion, the signed-in user, business
// objects, database operatives, event handlers, the batch scheduler's applet interface). Business
// objects read one SQLite database, which stands in for the product's database server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using Mono.Data.Sqlite;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core
{
    /// <summary>How bad a result is; the no-data level still counts as success.</summary>
    public enum ResultSeverity { Success, NoDataFound, Alert, Error }

    /// <summary>The outcome of an operation; results add up to the worst of them.</summary>
    public class Result
    {
        public static readonly Result Success = new Result(0, ResultSeverity.Success, "");

        public Result(object p_Source, long p_Code, ResultSeverity p_Severity, string p_sMessage) : this(p_Code, p_Severity, p_sMessage) { }

        public Result(long p_Code, ResultSeverity p_Severity, string p_sMessage)
        {
            Code = p_Code;
            Severity = p_Severity;
            Message = p_sMessage;
        }

        public long Code { get; private set; }
        public ResultSeverity Severity { get; private set; }
        public string Message { get; private set; }
        public bool IsSuccess { get { return Severity <= ResultSeverity.NoDataFound; } }
        public bool IsNoDataFound { get { return Severity == ResultSeverity.NoDataFound; } }

        public static Result operator +(Result p_First, Result p_Second)
        {
            Result worst = p_Second.Severity > p_First.Severity ? p_Second : p_First;
            string message = p_First.Message.Length == 0 ? p_Second.Message
                : p_Second.Message.Length == 0 ? p_First.Message : p_First.Message + " " + p_Second.Message;
            return new Result(worst.Code, worst.Severity, message);
        }
    }

    /// <summary>Conversions that take null and empty values.</summary>
    public static class Converter
    {
        public static string CastToString(object p_Value)
        {
            return Convert.ToString(p_Value, CultureInfo.InvariantCulture);
        }

        public static int CastToInt(object p_Value)
        {
            int value;
            int.TryParse(CastToString(p_Value), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            return value;
        }
    }

    /// <summary>The values that stand for "no value".</summary>
    public static class NullDefault
    {
        public const string StringDefault = "";
    }

    /// <summary>The user the host signs in: the database the user works on and the user's session.</summary>
    public class User
    {
        public User(string p_sDatabase) { Database = p_sDatabase; }
        public string Database { get; private set; }
        public Hashtable Session { get; } = new Hashtable();
    }

    /// <summary>A handler of a framework event, such as a formula.</summary>
    public interface IEventHandler
    {
        int HandlerKey { get; set; }
        string HandlerDisplayName { get; }
        Result LoadByKey();
    }

    /// <summary>Event handlers loaded by operatives.</summary>
    public interface IEventHandlerCollection
    {
        Result Load(DBOperativeCollection p_Operatives);
        IList List { get; }
        IEventHandler this[int p_Index] { get; }
    }

    /// <summary>An event handler (table EventHandler).</summary>
    public class EventHandler : BusinessObject, IEventHandler
    {
        public EventHandler() : base("EventHandler", "HandlerKey") { }
        public int HandlerKey { get { return Converter.CastToInt(this["HandlerKey"]); } set { this["HandlerKey"] = value; } }
        public string HandlerDisplayName { get { return Converter.CastToString(this["HandlerDisplayName"]); } }
    }

    /// <summary>Event handlers loaded by operatives.</summary>
    public class EventHandlerCollection : BusinessCollection<EventHandler>, IEventHandlerCollection
    {
        IEventHandler IEventHandlerCollection.this[int p_Index] { get { return this[p_Index]; } }
    }
}

namespace Welririx.Core.Data
{
    public enum ComparisonOperator { Equals }

    public enum OrderByDirection { Ascending }

    /// <summary>A condition on a column, given as "Entity.Column".</summary>
    public class IDOperativeByCommonID
    {
        /// <param name="p_sModule">The module that owns the entity; one database serves them all here.</param>
        public IDOperativeByCommonID(string p_sModule, string p_sColumn, ComparisonOperator p_Operator, object p_Value)
        {
            Column = p_sColumn;
            Operator = p_Operator;
            Value = p_Value;
        }

        public string Column { get; private set; }
        public ComparisonOperator Operator { get; private set; }
        public object Value { get; private set; }
    }

    /// <summary>The conditions of a load, all of which must hold.</summary>
    public class DBOperativeCollection : List<IDOperativeByCommonID> { }
}

namespace Welririx.Core.Business
{
    /// <summary>A component that works on the user's database.</summary>
    public abstract class Component
    {
        public User CurrentUser { get; set; }

        /// <summary>Runs a query whose values are the parameters @p0, @p1, ...</summary>
        protected DataTable Select(string p_sSql, IList p_Values)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + CurrentUser.Database + ";FailIfMissing=True"))
            using (SqliteCommand command = new SqliteCommand(p_sSql, connection))
            {
                for (int i = 0; i < p_Values.Count; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, p_Values[i]);
                }
                connection.Open();
                DataTable table = new DataTable();
                table.Load(command.ExecuteReader());
                return table;
            }
        }

        protected static Result NoDataFound(object p_Source)
        {
            return new Result(p_Source, 0, ResultSeverity.NoDataFound, "");
        }
    }

    /// <summary>A row of a table, loaded by its key.</summary>
    public abstract class BusinessObject : Component
    {
        private readonly Hashtable m_Values = new Hashtable();

        protected BusinessObject(string p_sTable, string p_sKeyColumn)
        {
            Table = p_sTable;
            KeyColumn = p_sKeyColumn;
        }

        public string Table { get; private set; }
        public string KeyColumn { get; private set; }

        protected object this[string p_sColumn] { get { return m_Values[p_sColumn]; } set { m_Values[p_sColumn] = value; } }

        internal void Fill(DataRow p_Row)
        {
            foreach (DataColumn column in p_Row.Table.Columns)
            {
                m_Values[column.ColumnName] = p_Row[column];
            }
        }

        public Result LoadByKey()
        {
            DataTable table = Select("SELECT * FROM " + Table + " WHERE " + KeyColumn + " = @p0", new[] { this[KeyColumn] });
            if (table.Rows.Count == 0)
            {
                return NoDataFound(this);
            }
            Fill(table.Rows[0]);
            return Result.Success;
        }
    }

    /// <summary>The rows of a table that meet the operatives, in the order set.</summary>
    public abstract class BusinessCollection<T> : Component, IEnumerable where T : BusinessObject, new()
    {
        private static readonly string[] m_Operators = { "=" };
        private readonly List<T> m_Items = new List<T>();
        private string m_sOrderBy = "";

        public IList List { get { return m_Items; } }

        public T this[int p_Index] { get { return m_Items[p_Index]; } }

        public IEnumerator GetEnumerator() { return m_Items.GetEnumerator(); }

        public void SetOrderBy(string p_sColumn, OrderByDirection p_Direction)
        {
            m_sOrderBy = " ORDER BY " + p_sColumn + (p_Direction == OrderByDirection.Ascending ? " ASC" : " DESC");
        }

        public Result Load(DBOperativeCollection p_Operatives)
        {
            StringBuilder sql = new StringBuilder("SELECT * FROM " + new T().Table);
            List<object> values = new List<object>();
            foreach (IDOperativeByCommonID operative in p_Operatives)
            {
                sql.Append(values.Count == 0 ? " WHERE " : " AND ").Append(operative.Column)
                    .Append(" " + m_Operators[(int)operative.Operator] + " @p" + values.Count);
                values.Add(operative.Value);
            }
            m_Items.Clear();
            foreach (DataRow row in Select(sql + m_sOrderBy, values).Rows)
            {
                T item = new T();
                item.CurrentUser = CurrentUser;
                item.Fill(row);
                m_Items.Add(item);
            }
            return m_Items.Count == 0 ? NoDataFound(this) : Result.Success;
        }
    }
}

namespace Welririx.Core.BatchProcessing
{
    /// <summary>What the batch scheduler calls on a task's configuration applet.</summary>
    public interface ICalendarBasedTaskApplet
    {
        Result GetCondition(int scheduleKey, out object condition);
        string TaskConfig { get; set; }
        string TaskConfigPageName { get; }
    }
}
