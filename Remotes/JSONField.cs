/*
 * Holds one shared string, "SocketPacketType", in a static field that callers read by name.
 */
using System;

namespace Remotes
{
    public static class JSONField
    {
        public static String SocketPacketType = "SocketPacketType";
    }
}
