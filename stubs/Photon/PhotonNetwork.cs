// Stand-in for the Photon networking client: only the room and the local player, which exist
// once the host has joined a room.
public class Room
{
    public string Name { get; internal set; }
}

public class PhotonPlayer
{
    public int ID { get; internal set; }
}

public static class PhotonNetwork
{
    public static Room room { get; private set; }

    public static PhotonPlayer player { get; private set; }

    /// <summary>The platform's part: the local client is in the named room as the given player.</summary>
    public static void JoinLocalRoom(string roomName, int playerId)
    {
        room = new Room { Name = roomName };
        player = new PhotonPlayer { ID = playerId };
    }

    /// <summary>The platform's part: the local client leaves its room.</summary>
    public static void LeaveLocalRoom()
    {
        room = null;
        player = null;
    }
}
