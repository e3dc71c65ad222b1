/*
 * Declares the option sets and byte parameter keys grouped in this load-balancing namespace:
 * authentication, encryption, joining, lobby, matchmaking, property scope, receivers and server
 * kind.
 */
namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum AuthModeOption
    {
        Auth        = 0,
        AuthOnce    = 1,
        AuthOnceWss = 2
    }

    /// <summary>
    /// These are byte constants 0 to 2, so they can be used directly as byte keys without a cast.
    /// </summary>
    public static class EncryptionDataParameters
    {
        public const byte Mode      = 0;
        public const byte Secret1   = 1;
        public const byte Secret2   = 2;
    }

    public enum EncryptionMode
    {
        PayloadEncryption   = 0,
        DatagramEncryption  = 10
    }

    public enum JoinMode : byte
    {
        Default             = 0,
        CreateIfNotExists   = 1,
        JoinOrRejoin        = 2,
        RejoinOnly          = 3
    }

    public enum JoinType
    {
        CreateRoom          = 0,
        JoinRoom            = 1,
        JoinRandomRoom      = 2,
        JoinOrCreateRoom    = 3
    }

    public enum LobbyType : byte
    {
        Default             = 0,
        /// <summary>
        /// No member takes value 1, so nothing sits between Default and SqlLobby.
        /// </summary>
        SqlLobby            = 2,
        AsyncRandomLobby    = 3
    }

    public enum MatchmakingMode : byte
    {
        FillRoom            = 0,
        SerialMatching      = 1,
        RandomMatching      = 2
    }

    /// <summary>
    /// With Flags, GameAndActor (3) equals Game | Actor (1 | 2), and None (0) is the empty set.
    /// </summary>
    [System.Flags]
    public enum PropertyTypeFlag : byte
    {
        None            = 0,
        Game            = 1,
        Actor           = 2,
        GameAndActor    = 3
    }

    public enum ReceiverGroup : byte
    {
        Others          = 0,
        All             = 1,
        MasterClient    = 2
    }

    public enum ServerConnection
    {
        MasterServer    = 0,
        GameServer      = 1,
        NameServer      = 2
    }
}
