// Stand-in for the AutoServer debug web server that the match server opens for its tools. The
// client never starts it; handlers the code registers are accepted and never served.
using System;

namespace AutoServer
{
    public class Server
    {
        public void AddHandler(string path, Func<string, string> handler) { }
    }

    public class AutoServerProxy
    {
    }
}
