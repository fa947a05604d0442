// Stand-in for the Welririx framework (Welririx.Core), which is not to be had: results,
// conversions, the server application, enumerations and the signed-in user.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using Welririx.Core.Configuration;

namespace Welririx.Core
{
    public enum ResultSeverity
    {
        Warning,
        Error,
        Severe
    }

    /// <summary>
    /// Gathers entries; it stops being a success once an Error or Severe entry is in it. "No data
    /// found" is a success marker that a load sets when no row matched.
    /// </summary>
    public class Result
    {
        private readonly List<Tuple<long, ResultSeverity, string>> _entries = new List<Tuple<long, ResultSeverity, string>>();

        public Result()
        {
        }

        public Result(long code, ResultSeverity severity, string message)
            : this(null, code, severity, message)
        {
        }

        public Result(object source, long code, ResultSeverity severity, string message)
        {
            _entries.Add(Tuple.Create(code, severity, message));
        }

        public static Result Success
        {
            get { return new Result(); }
        }

        public bool IsSuccess
        {
            get { return !Failing.Any(); }
        }

        public bool IsNoDataFound { get; set; }

        /// <summary>
        /// The code of the first failing entry, 0 while the result is a success.
        /// </summary>
        public long Code
        {
            get { return Failing.Select(e => e.Item1).FirstOrDefault(); }
        }

        public IEnumerable<string> Messages
        {
            get { return _entries.Select(e => e.Item3); }
        }

        private IEnumerable<Tuple<long, ResultSeverity, string>> Failing
        {
            get { return _entries.Where(e => e.Item2 != ResultSeverity.Warning); }
        }

        public Result Add(Result other)
        {
            _entries.AddRange(other._entries.ToList());
            IsNoDataFound |= other.IsNoDataFound;
            return this;
        }

        public static Result operator +(Result left, Result right)
        {
            return new Result().Add(left).Add(right);
        }
    }

    public static class Converter
    {
        public static string CastToString(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        public static int CastToInt(object value)
        {
            int number;
            return int.TryParse(CastToString(value), NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number : 0;
        }
    }

    public static class ServerApplication
    {
        public static LocalStrings Strings { get; } = new LocalStrings();

        public static EnumerationsConfig EnumerationsConfig { get; } = new EnumerationsConfig();

        /// <summary>
        /// Creates the class whose full type name is the moniker. The arguments are the caller's
        /// context; the stand-in's components need none of it.
        /// </summary>
        public static object NewComponent(string moniker, params object[] args)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(moniker);
                if (type != null)
                    return Activator.CreateInstance(type);
            }
            throw new TypeLoadException("No class for the moniker " + moniker);
        }

        /// <summary>
        /// An interface IX stands for the class X of the same namespace and assembly.
        /// </summary>
        public static Type ComponentType(Type type)
        {
            return type.IsInterface ? type.Assembly.GetType(type.Namespace + "." + type.Name.Substring(1), true) : type;
        }
    }

    /// <summary>
    /// Strings by key from the owner's resource file "Strings" (its namespace + ".Strings").
    /// </summary>
    public class LocalStrings
    {
        public string LoadLocalString(string key, object owner)
        {
            return LoadLocalString(key, owner, new string[0]);
        }

        public string LoadLocalString(string key, object owner, string[] args)
        {
            Type type = owner.GetType();
            string text = new ResourceManager(type.Namespace + ".Strings", type.Assembly).GetString(key, CultureInfo.CurrentUICulture);
            return string.Format(text ?? key, args);
        }
    }

    /// <summary>
    /// The signed-in user. Sign-in is not rebuilt: this is a plain stand-in user.
    /// </summary>
    public class User
    {
        public UserInfo UserInfo { get; } = new UserInfo();

        /// <summary>
        /// Stands in for the licence server, which always refuses.
        /// </summary>
        public bool HasLicense(string licenseName)
        {
            return false;
        }
    }

    public class UserInfo
    {
    }
}

namespace Welririx.Core.Configuration
{
    public class EnumerationsConfig
    {
        public EnumerationUtil GetEnumerationUtil(Type enumType)
        {
            return new EnumerationUtil(enumType);
        }
    }

    /// <summary>
    /// Enumerates an enum's values; a value's display text is its Description, else its name.
    /// </summary>
    public class EnumerationUtil : IEnumerable
    {
        private readonly Type _enumType;

        public EnumerationUtil(Type enumType)
        {
            _enumType = enumType;
        }

        public IEnumerator GetEnumerator()
        {
            return Enum.GetValues(_enumType).GetEnumerator();
        }

        public string GetDisplayText(object value)
        {
            var field = _enumType.GetField(Enum.GetName(_enumType, value));
            var description = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description != null ? description.Description : field.Name;
        }
    }
}
