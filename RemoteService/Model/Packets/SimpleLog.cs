/*
 * Writes each remote packet to the debug log as one line, using the simple-string formatter that
 * matches its type.
 */
using log4net;

namespace RemoteService.Model.Packets
{
    /// <summary>
    /// Logs a remote packet as one semicolon-separated line.
    /// </summary>
    public static class SimpleLog
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SimpleLog));

        public static void LogPacket(IRemotePacket packet)
        {
            string line;
            // Each known type has its own formatter; any other packet falls back to ToString.
            if (packet is AnswerPacket)
                line = AnswerPacket.AnswerToSimpleString((AnswerPacket)packet);
            else if (packet is PresencePacket)
                line = PresencePacket.PresenceToSimpleString((PresencePacket)packet);
            else if (packet is TeacherPacket)
                line = TeacherPacket.TeacherToSimpleString((TeacherPacket)packet);
            else if (packet is LoginPacket)
                line = LoginPacket.LoginToSimpleString((LoginPacket)packet);
            else
                line = packet.ToString();
            // Debug level, so the lines appear only when log4net enables debug output for this
            // logger.
            log.Debug(line);
        }
    }
}
