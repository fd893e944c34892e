// Stand-in for the AutoServer debug web server that the match server opens for its tools. The
// client never starts it; this keeps the handlers the code registers and answers no network.
using System;
using System.Collections.Generic;

namespace AutoServer
{
    public class Server
    {
        public readonly Dictionary<string, Func<string, string>> handlers = new Dictionary<string, Func<string, string>>();

        public void AddHandler(string path, Func<string, string> handler) => handlers[path] = handler;
    }

    public class AutoServerProxy
    {
    }
}
