namespace RemoteService.Model.Packets
{
    /// <summary>
    /// The numbers are the protocol with the socket clients; they were chosen here.
    /// </summary>
    public enum SocketPacketType
    {
        Unknown = 0,

        // client -> service
        NewState = 1,
        ShowWindow = 2,
        HideWindow = 3,
        Terminate = 4,
        ChangeLanguagePacket = 5,
        RemoteServiceInfoRequest = 6,
        ReceiversInfoRequest = 7,
        PingRequest = 8,

        // service -> client
        PingResponse = 20,
        Terminating = 21,
        MaxRemoteChanged = 22,
        ErrorIndicationPacket = 23,
        ReceiversInfoPacket = 24,
        RemoteServiceInfoPacket = 25,
        AnswerPacket = 26,
        PresencePacket = 27,
        TeacherPacket = 28,
        LoginPacket = 29
    }
}
