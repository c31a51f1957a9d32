// Stand-in of the Java runtime types (java.lang, java.lang.reflect) that the app names, for the
// phone stand-in: plain .NET classes.
using System.Reflection;

namespace Java.Lang
{
    public interface ICharSequence
    {
    }

    public class Object
    {
        public Class Class => new Class(GetType());

        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public static implicit operator Object(string[] values) => values == null ? null : new Array(values);

        public static explicit operator string[](Object value) => value == null ? null : (string[])((Array)value).Items;

        internal sealed class Array : Object
        {
            internal readonly object[] Items;

            internal Array(object[] items) { Items = items; }
        }
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;

        public String(string value) { this.value = value ?? ""; }

        public override string ToString() => value;
    }

    public class Class : Object
    {
        private readonly System.Type type;

        internal Class(System.Type type) { this.type = type; }

        public Reflect.Field GetDeclaredField(string name)
        {
            // Inherited public and protected instance fields are found too, unlike Java, whose
            // getDeclaredField finds only the fields the class itself declares.
            var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null)
                throw new NoSuchFieldException(name);
            return new Reflect.Field(field);
        }
    }

    public class Exception : System.Exception
    {
        public Exception() { }

        public Exception(string message) : base(message) { }

        public void PrintStackTrace() => System.Console.Error.WriteLine(ToString());
    }

    public class NoSuchFieldException : Exception
    {
        public NoSuchFieldException(string message) : base(message) { }
    }

    public class OutOfMemoryError : System.Exception
    {
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Field : Java.Lang.Object
    {
        private readonly FieldInfo field;

        internal Field(FieldInfo field) { this.field = field; }

        public bool Accessible { get; set; }

        public Java.Lang.Object Get(Java.Lang.Object obj)
        {
            // A plain Java.Lang.Exception is thrown here, where Java throws
            // IllegalAccessException.
            if (!Accessible && !field.IsPublic)
                throw new Java.Lang.Exception("IllegalAccessException: " + field.Name);
            return (Java.Lang.Object)field.GetValue(obj);
        }
    }
}
