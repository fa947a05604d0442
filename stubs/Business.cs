// Stand-in for the Welririx framework (Welririx.Core.Business, Welririx.Core.Data), which is not
// to be had: business components and collections kept in SQLite through Mono.Data.Sqlite.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Welririx.Core.Data;

namespace Welririx.Core.Data
{
    public static class Database
    {
        /// <summary>
        /// The file named by WELRIRIX_DB when it is set (a test's or a start's own database), else
        /// the connection string "Welririx" of Web.config.
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("WELRIRIX_DB");
                return string.IsNullOrEmpty(file) ? ConfigurationManager.ConnectionStrings["Welririx"].ConnectionString : "Data Source=" + file;
            }
        }

        /// <summary>
        /// Runs the SQL with the values as parameters @p0, @p1, ...; each row goes to onRow.
        /// </summary>
        public static int Execute(string sql, IList<object> values, Action<IDataRecord> onRow = null)
        {
            using (DbConnection connection = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection())
            {
                connection.ConnectionString = ConnectionString;
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    for (int i = 0; i < values.Count; i++)
                    {
                        DbParameter parameter = command.CreateParameter();
                        parameter.ParameterName = "@p" + i;
                        parameter.Value = ToColumn(values[i]);
                        command.Parameters.Add(parameter);
                    }
                    int rows = 0;
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            rows++;
                            onRow?.Invoke(reader);
                        }
                    }
                    return rows;
                }
            }
        }

        private static object ToColumn(object value)
        {
            if (value is Enum)
                return Convert.ToInt32(value);
            if (value is bool)
                return (bool)value ? 1 : 0;
            return value ?? DBNull.Value;
        }
    }
}

namespace Welririx.Core.Business
{
    public enum OrderByDirection
    {
        Ascending
    }

    /// <summary>
    /// A component is a row of the table named after its class, keyed by the int property
    /// "(class name)Key"; its other public read-write properties of plain types are the columns.
    /// </summary>
    public abstract class BusinessComponent
    {
        private PropertyInfo KeyProperty
        {
            get { return GetType().GetProperty(GetType().Name + "Key"); }
        }

        private IEnumerable<PropertyInfo> Columns
        {
            get { return Mapping.Columns(GetType()).Where(p => p != KeyProperty); }
        }

        public Result Load()
        {
            return LoadWhere(KeyProperty.Name + " = @p0", new List<object> { KeyProperty.GetValue(this) });
        }

        public Result Load<T>(Expression<Func<T, bool>> predicate)
        {
            var values = new List<object>();
            return LoadWhere(Mapping.Where(predicate.Body, values), values);
        }

        public Result Add()
        {
            return Mapping.Run(this, () =>
            {
                string columns = string.Join(", ", Columns.Select(p => p.Name));
                string sql = "INSERT INTO " + GetType().Name + " (" + columns + ") VALUES (" + string.Join(", ", Columns.Select((p, i) => "@p" + i)) + "); SELECT last_insert_rowid()";
                Database.Execute(sql, Columns.Select(p => p.GetValue(this)).ToList(), r => KeyProperty.SetValue(this, Convert.ToInt32(r[0])));
                return Result.Success;
            });
        }

        public Result Update()
        {
            return Mapping.Run(this, () =>
            {
                var values = Columns.Select(p => p.GetValue(this)).ToList();
                string sets = string.Join(", ", Columns.Select((p, i) => p.Name + " = @p" + i));
                values.Add(KeyProperty.GetValue(this));
                Database.Execute("UPDATE " + GetType().Name + " SET " + sets + " WHERE " + KeyProperty.Name + " = @p" + (values.Count - 1), values);
                return Result.Success;
            });
        }

        public Result Delete()
        {
            return Mapping.Run(this, () =>
            {
                Database.Execute("DELETE FROM " + GetType().Name + " WHERE " + KeyProperty.Name + " = @p0", new List<object> { KeyProperty.GetValue(this) });
                return Result.Success;
            });
        }

        public virtual void Clear()
        {
            foreach (PropertyInfo property in Mapping.Columns(GetType()))
                property.SetValue(this, property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null);
        }

        /// <summary>
        /// Sets the columns from a row; a component that holds another one loads it here.
        /// </summary>
        protected internal virtual void Fill(IDataRecord record)
        {
            foreach (PropertyInfo property in Mapping.Columns(GetType()))
            {
                object value = record[property.Name];
                Type type = property.PropertyType;
                if (value is DBNull)
                    value = type.IsValueType ? Activator.CreateInstance(type) : null;
                else
                    value = type.IsEnum ? Enum.ToObject(type, Convert.ToInt32(value)) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                property.SetValue(this, value);
            }
        }

        private Result LoadWhere(string where, List<object> values)
        {
            return Mapping.Run(this, () => new Result { IsNoDataFound = Database.Execute("SELECT * FROM " + GetType().Name + " WHERE " + where + " LIMIT 1", values, Fill) == 0 });
        }
    }

    public class BusinessCollection<T> : IEnumerable where T : class
    {
        protected readonly List<T> Items = new List<T>();

        public int Count
        {
            get { return Items.Count; }
        }

        public Result Add(T component)
        {
            Items.Add(component);
            return Result.Success;
        }

        /// <summary>
        /// Loads the rows that match into new components, in place of what the collection held.
        /// </summary>
        public Result Load(Expression<Func<T, bool>> predicate)
        {
            Type type = ServerApplication.ComponentType(typeof(T));
            var values = new List<object>();
            string sql = "SELECT * FROM " + type.Name + " WHERE " + Mapping.Where(predicate.Body, values);
            Items.Clear();
            return Mapping.Run(this, () => new Result
            {
                IsNoDataFound = Database.Execute(sql, values, r =>
                {
                    var component = (BusinessComponent)Activator.CreateInstance(type);
                    component.Fill(r);
                    Items.Add((T)(object)component);
                }) == 0
            });
        }

        public void SetOrderBy(string property, OrderByDirection direction)
        {
            PropertyInfo info = typeof(T).GetProperty(property);
            var ordered = Items.OrderBy(i => info.GetValue(i)).ToList();
            Items.Clear();
            Items.AddRange(ordered);
        }

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }

    internal static class Mapping
    {
        private static readonly Dictionary<ExpressionType, string> Operators = new Dictionary<ExpressionType, string>
        {
            { ExpressionType.Equal, "=" },
            { ExpressionType.LessThanOrEqual, "<=" },
            { ExpressionType.GreaterThan, ">" },
            { ExpressionType.AndAlso, "AND" }
        };

        public static IEnumerable<PropertyInfo> Columns(Type type)
        {
            return type.GetProperties().Where(p => p.CanWrite && (p.PropertyType.IsPrimitive || p.PropertyType.IsEnum || p.PropertyType == typeof(string) || p.PropertyType == typeof(decimal)));
        }

        /// <summary>
        /// Turns a predicate into SQL: a member chain on the parameter is the column named by its
        /// last member (x.ApprovalGroup.ApprovalGroupKey is ApprovalGroupKey), anything else is
        /// evaluated and goes in as a parameter.
        /// </summary>
        public static string Where(Expression expression, List<object> values)
        {
            while (expression.NodeType == ExpressionType.Convert)
                expression = ((UnaryExpression)expression).Operand;

            var binary = expression as BinaryExpression;
            if (binary != null)
                return "(" + Where(binary.Left, values) + " " + Operators[binary.NodeType] + " " + Where(binary.Right, values) + ")";

            var member = expression as MemberExpression;
            Expression root = member;
            while (root is MemberExpression)
                root = ((MemberExpression)root).Expression;
            if (root is ParameterExpression)
                return member.Member.Name;

            values.Add(Expression.Lambda(expression).Compile().DynamicInvoke());
            return "@p" + (values.Count - 1);
        }

        public static Result Run(object source, Func<Result> operation)
        {
            try
            {
                return operation();
            }
            catch (DbException ex)
            {
                return new Result(source, 1L, ResultSeverity.Error, ex.Message);
            }
        }
    }
}
