namespace Galviren.Classes.Device.ServerService
{
    /// <summary>
    /// Kind of program that sends a Packet (Packet.ClientAppType); the Pom channel writes the same
    /// value as the literal 11000.
    /// </summary>
    public enum ClientAppType
    {
        PosClient = 11000
    }
}
