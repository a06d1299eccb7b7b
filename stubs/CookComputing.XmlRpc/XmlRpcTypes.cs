// A small stand-in for the CookComputing.XmlRpc (XML-RPC.NET) library, written for this project.
// It holds only the members the program calls: the attributes, XmlRpcStruct, IXmlRpcProxy and
// the fault exception. The client itself is in XmlRpcClientProtocol.cs.
using System;
using System.Collections;

namespace CookComputing.XmlRpc
{
    /// <summary>
    /// Declares only the XML-RPC attributes, struct, proxy interface and fault exception the
    /// program names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class XmlRpcUrlAttribute : Attribute
    {
        public XmlRpcUrlAttribute(string url)
        {
            Uri = url;
        }

        public string Uri { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class XmlRpcMethodAttribute : Attribute
    {
        public XmlRpcMethodAttribute(string method)
        {
            Method = method;
        }

        public string Method { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class XmlRpcBeginAttribute : Attribute
    {
        public XmlRpcBeginAttribute(string method)
        {
            Method = method;
        }

        public string Method { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class XmlRpcMemberAttribute : Attribute
    {
        public XmlRpcMemberAttribute(string member)
        {
            Member = member;
        }

        public string Member { get; private set; }
    }

    public class XmlRpcStruct : Hashtable
    {
    }

    /// <summary>
    /// Empty here, unlike the library's IXmlRpcProxy, which declares proxy settings such as Url and
    /// Timeout.
    /// </summary>
    public interface IXmlRpcProxy
    {
    }

    public class XmlRpcFaultException : Exception
    {
        public XmlRpcFaultException(int faultCode, string faultString)
            : base("Server returned a fault exception: [" + faultCode + "] " + faultString)
        {
            FaultCode = faultCode;
            FaultString = faultString;
        }

        public int FaultCode { get; private set; }

        public string FaultString { get; private set; }
    }
}
