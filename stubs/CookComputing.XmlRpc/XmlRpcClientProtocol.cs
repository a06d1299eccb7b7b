// A small stand-in for the CookComputing.XmlRpc (XML-RPC.NET) library, written for this project.
// It holds only the members the program calls: an XML-RPC client over HTTP POST that writes
// <methodCall>, reads <methodResponse> and maps the answer onto the calling method's return type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace CookComputing.XmlRpc
{
    public class XmlRpcClientProtocol
    {
        private const string DateFormat = "yyyyMMdd'T'HH':'mm':'ss";
        private static readonly string[] DateFormats = new string[]
        {
            "yyyyMMdd'T'HH':'mm':'ss", "yyyy-MM-dd'T'HH':'mm':'ss", "yyyyMMdd'T'HHmmss"
        };

        public XmlRpcClientProtocol()
        {
            object[] attrs = GetType().GetCustomAttributes(typeof(XmlRpcUrlAttribute), true);
            if (attrs.Length > 0)
            {
                Url = ((XmlRpcUrlAttribute)attrs[0]).Uri;
            }
        }

        public string Url { get; set; }

        protected object Invoke(string methodName, params object[] parameters)
        {
            byte[] body = BuildCall(methodName, parameters ?? new object[0]);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            request.ContentType = "text/xml";
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            XmlDocument doc = new XmlDocument();
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                doc.Load(stream);
            }
            return MapResult(methodName, ParseResponse(doc));
        }

        protected IAsyncResult BeginInvoke(string methodName, object[] parameters, AsyncCallback callback, object asyncState)
        {
            Task<object> task = Task<object>.Factory.StartNew(delegate(object state)
            {
                return Invoke(methodName, parameters);
            }, asyncState);
            if (callback != null)
            {
                task.ContinueWith(delegate(Task<object> done)
                {
                    callback(done);
                });
            }
            return task;
        }

        protected object EndInvoke(IAsyncResult asyncResult)
        {
            Task<object> task = (Task<object>)asyncResult;
            try
            {
                return task.Result;
            }
            catch (AggregateException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        private static byte[] BuildCall(string methodName, object[] parameters)
        {
            MemoryStream buffer = new MemoryStream();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter w = XmlWriter.Create(buffer, settings))
            {
                w.WriteStartDocument();
                w.WriteStartElement("methodCall");
                w.WriteElementString("methodName", methodName);
                w.WriteStartElement("params");
                foreach (object parameter in parameters)
                {
                    w.WriteStartElement("param");
                    WriteValue(w, parameter);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndDocument();
            }
            return buffer.ToArray();
        }

        private static void WriteValue(XmlWriter w, object value)
        {
            w.WriteStartElement("value");
            if (value == null)
            {
                w.WriteElementString("nil", "");
            }
            else if (value is string)
            {
                w.WriteElementString("string", (string)value);
            }
            else if (value is Enum || value is int || value is uint || value is short || value is ushort
                || value is byte || value is sbyte || value is long || value is ulong)
            {
                long number = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                w.WriteElementString("int", number.ToString(CultureInfo.InvariantCulture));
            }
            else if (value is bool)
            {
                w.WriteElementString("boolean", (bool)value ? "1" : "0");
            }
            else if (value is float || value is double || value is decimal)
            {
                double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                w.WriteElementString("double", number.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is DateTime)
            {
                w.WriteElementString("dateTime.iso8601", ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture));
            }
            else if (value is IDictionary)
            {
                w.WriteStartElement("struct");
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    WriteMember(w, Convert.ToString(entry.Key, CultureInfo.InvariantCulture), entry.Value);
                }
                w.WriteEndElement();
            }
            else if (value is IEnumerable)
            {
                // In this stub a byte[] parameter takes this branch and goes out as an array of
                // one int per byte, unlike XML-RPC.NET, which sends byte[] as base64; replies
                // still read base64 back into byte[].
                w.WriteStartElement("array");
                w.WriteStartElement("data");
                foreach (object item in (IEnumerable)value)
                {
                    WriteValue(w, item);
                }
                w.WriteEndElement();
                w.WriteEndElement();
            }
            else
            {
                w.WriteStartElement("struct");
                foreach (PropertyInfo property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.CanRead && property.GetGetMethod() != null && property.GetIndexParameters().Length == 0)
                    {
                        WriteMember(w, MemberName(property), property.GetValue(value, null));
                    }
                }
                foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    WriteMember(w, MemberName(field), field.GetValue(value));
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        private static void WriteMember(XmlWriter w, string name, object value)
        {
            if (value == null)
            {
                return;
            }
            w.WriteStartElement("member");
            w.WriteElementString("name", name);
            WriteValue(w, value);
            w.WriteEndElement();
        }

        private static string MemberName(MemberInfo member)
        {
            object[] attrs = member.GetCustomAttributes(typeof(XmlRpcMemberAttribute), true);
            if (attrs.Length > 0)
            {
                return ((XmlRpcMemberAttribute)attrs[0]).Member;
            }
            return member.Name;
        }

        private static List<XmlElement> Children(XmlNode node)
        {
            List<XmlElement> result = new List<XmlElement>();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child is XmlElement)
                {
                    result.Add((XmlElement)child);
                }
            }
            return result;
        }

        private static XmlElement Child(XmlNode node, string name)
        {
            foreach (XmlElement child in Children(node))
            {
                if (child.Name == name)
                {
                    return child;
                }
            }
            throw new XmlException("XML-RPC response: <" + name + "> missing in <" + node.Name + ">");
        }

        private static object ParseResponse(XmlDocument doc)
        {
            XmlElement root = doc.DocumentElement;
            if (root == null || root.Name != "methodResponse")
            {
                throw new XmlException("XML-RPC response: <methodResponse> expected");
            }
            List<XmlElement> children = Children(root);
            if (children.Count > 0 && children[0].Name == "fault")
            {
                XmlRpcStruct fault = ParseValue(Child(children[0], "value")) as XmlRpcStruct;
                if (fault == null)
                {
                    throw new XmlException("XML-RPC response: fault is not a struct");
                }
                object code = fault["faultCode"];
                throw new XmlRpcFaultException(code is int ? (int)code : 0, Convert.ToString(fault["faultString"]));
            }
            return ParseValue(Child(Child(Child(root, "params"), "param"), "value"));
        }

        private static object ParseValue(XmlElement valueElement)
        {
            List<XmlElement> children = Children(valueElement);
            if (children.Count == 0)
            {
                return valueElement.InnerText;
            }
            XmlElement typed = children[0];
            string text = typed.InnerText;
            switch (typed.Name)
            {
                case "int":
                case "i4":
                case "i8":
                    long number = long.Parse(text.Trim(), CultureInfo.InvariantCulture);
                    if (number >= int.MinValue && number <= int.MaxValue)
                    {
                        return (int)number;
                    }
                    return number;
                case "boolean":
                    return text.Trim() == "1" || text.Trim().ToLowerInvariant() == "true";
                case "string":
                    return text;
                case "double":
                    return double.Parse(text.Trim(), CultureInfo.InvariantCulture);
                case "dateTime.iso8601":
                    return DateTime.ParseExact(text.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
                case "base64":
                    return Convert.FromBase64String(text.Trim());
                case "nil":
                    return null;
                case "struct":
                    XmlRpcStruct result = new XmlRpcStruct();
                    foreach (XmlElement member in Children(typed))
                    {
                        result[Child(member, "name").InnerText] = ParseValue(Child(member, "value"));
                    }
                    return result;
                case "array":
                    List<object> items = new List<object>();
                    foreach (XmlElement item in Children(Child(typed, "data")))
                    {
                        items.Add(ParseValue(item));
                    }
                    return items.ToArray();
                default:
                    throw new XmlException("XML-RPC response: unknown value type <" + typed.Name + ">");
            }
        }

        private object MapResult(string methodName, object value)
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                foreach (MethodInfo method in type.GetMethods(flags))
                {
                    object[] attrs = method.GetCustomAttributes(typeof(XmlRpcMethodAttribute), true);
                    if (attrs.Length > 0 && ((XmlRpcMethodAttribute)attrs[0]).Method == methodName)
                    {
                        if (method.ReturnType == typeof(void) || method.ReturnType == typeof(object))
                        {
                            return value;
                        }
                        return ConvertTo(value, method.ReturnType);
                    }
                }
            }
            return value;
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                return ConvertTo(value, underlying);
            }
            if (type.IsEnum)
            {
                if (value is string)
                {
                    return Enum.Parse(type, (string)value, true);
                }
                return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (value is XmlRpcStruct)
            {
                return ToObject((XmlRpcStruct)value, type);
            }
            if (value is object[])
            {
                object[] items = (object[])value;
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                    for (int i = 0; i < items.Length; i++)
                    {
                        array.SetValue(ConvertTo(items[i], type.GetElementType()), i);
                    }
                    return array;
                }
                if (type.IsGenericType && typeof(IList).IsAssignableFrom(type))
                {
                    IList list = (IList)Activator.CreateInstance(type);
                    foreach (object item in items)
                    {
                        list.Add(ConvertTo(item, type.GetGenericArguments()[0]));
                    }
                    return list;
                }
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            return value;
        }

        private static object ToObject(XmlRpcStruct source, Type type)
        {
            object target = Activator.CreateInstance(type, true);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                string name = MemberName(field);
                if (source.ContainsKey(name))
                {
                    field.SetValue(target, ConvertTo(source[name], field.FieldType));
                }
            }
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                string name = MemberName(property);
                if (property.CanWrite && property.GetSetMethod() != null && property.GetIndexParameters().Length == 0
                    && source.ContainsKey(name))
                {
                    property.SetValue(target, ConvertTo(source[name], property.PropertyType), null);
                }
            }
            return target;
        }
    }
}
