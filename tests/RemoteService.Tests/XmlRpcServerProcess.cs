/*
 * Starts testing_server.py under python3 on a loopback port and wraps its stub.* control calls in
 * an XML-RPC client. The constructor finds the script by walking up from the base directory and
 * reads the port from the first output line. It then hands the rest of the output to a background
 * reader, whose last lines the Output property returns for failure messages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CookComputing.XmlRpc;

namespace RemoteService.Tests
{
    // The stub.* control calls of the Python stand-in for the testing server.
    public class TestingServerStub : XmlRpcClientProtocol
    {
        [XmlRpcMethod("stub.set")]
        public bool Set(string key, object value)
        {
            return (bool)Invoke("stub.set", key, value);
        }

        [XmlRpcMethod("stub.clear")]
        public bool Clear()
        {
            return (bool)Invoke("stub.clear");
        }

        // Every call received since the last clear as { method, params[] }, in order.
        [XmlRpcMethod("stub.calls")]
        public object[] Calls()
        {
            return (object[])Invoke("stub.calls");
        }

        public List<string> MethodNames()
        {
            // Each entry of Calls is an object[] holding the method name and then its parameter
            // array.
            return Calls().Cast<object[]>().Select(c => (string)c[0]).ToList();
        }

        public List<object[]> CallsOf(string method)
        {
            // Only the parameter arrays of the matching calls are returned, in the order they were
            // received.
            return Calls().Cast<object[]>().Where(c => (string)c[0] == method).Select(c => (object[])c[1]).ToList();
        }
    }

    // Runs the stand-in on a loopback port (0 = a free one) until Dispose.
    public sealed class XmlRpcServerProcess : IDisposable
    {
        private const string Script = "stubs/testing-server/testing_server.py";
        private readonly Process process;
        private readonly List<string> output = new List<string>();

        public XmlRpcServerProcess(int port)
        {
            DirectoryInfo root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, Script)))
            {
                root = root.Parent;
            }
            // The script path is quoted so spaces survive, and the port argument may be 0.
            ProcessStartInfo info = new ProcessStartInfo("python3", "\"" + Path.Combine(root.FullName, Script) + "\" " + port);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            process = Process.Start(info);
            try
            {
                string first = process.StandardOutput.ReadLine();
                if (first == null || !first.StartsWith("listening on 127.0.0.1:"))
                {
                    throw new InvalidOperationException("testing server did not start: " + first);
                }
                Port = int.Parse(first.Substring(first.LastIndexOf(':') + 1));
            }
            catch
            {
                // On any failure the process is killed before rethrowing, so no server is left
                // running.
                Dispose();
                throw;
            }
            // The reader keeps draining standard output until the process ends and keeps every
            // line for Output. It is a background thread so it never keeps the test process alive.
            Thread reader = new Thread(delegate()
            {
                for (string line; (line = process.StandardOutput.ReadLine()) != null; )
                {
                    lock (output)
                    {
                        output.Add(line);
                    }
                }
            });
            reader.IsBackground = true;
            reader.Start();
            Stub = new TestingServerStub();
            Stub.Url = "http://127.0.0.1:" + Port + "/RPC2";
        }

        public int Port { get; private set; }

        public TestingServerStub Stub { get; private set; }

        public string Output
        {
            get
            {
                lock (output)
                {
                    // Only the last 30 lines are joined; with fewer lines the skip count is
                    // negative and every line is kept.
                    return string.Join("\n", output.Skip(output.Count - 30));
                }
            }
        }

        public void Dispose()
        {
            try
            {
                // A second Dispose finds the process exited and does nothing.
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
                // exited meanwhile
            }
        }
    }
}
