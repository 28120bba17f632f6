// Stand-in for Steam through Steamworks.NET: one Steam for all peers of this process, each peer a user
// (Peer.steamId, its name as persona name, Peer.friends), lobbies with data, and callbacks run in the frame loop.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong _id) { m_SteamID = _id; }
        public override string ToString() => m_SteamID.ToString();
    }

    public enum EResult { k_EResultOK = 1 }
    public enum ELobbyType { k_ELobbyTypePublic = 2 }
    public enum ELobbyDistanceFilter { k_ELobbyDistanceFilterDefault = 1 }
    public enum EFriendFlags { k_EFriendFlagAll = 0xFFFF }

    public struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }
    public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; }
    public struct GameLobbyJoinRequested_t { public CSteamID m_steamIDLobby; }
    public struct LobbyMatchList_t { public uint m_nLobbiesMatching; }
    public struct LobbyDataUpdate_t { public ulong m_ulSteamIDLobby; }

    public class Callback<T>
    {
        public delegate void DispatchDelegate(T param);
        static readonly List<(Peer peer, DispatchDelegate func)> registered = new();

        public static Callback<T> Create(DispatchDelegate _func)
        {
            registered.Add((Peer.Current, _func));
            return new Callback<T>();
        }

        internal static void Raise(Peer _peer, T _value)
        {
            Loop.Post(_peer, () =>
            {
                foreach (var (_p, _func) in registered.ToList())
                    if (_p == _peer) _func(_value);
            });
        }
    }

    class Lobby
    {
        public ulong id;
        public readonly List<Peer> members = new();
        public readonly Dictionary<string, string> data = new();
    }

    public static class SteamMatchmaking
    {
        static readonly List<Lobby> lobbies = new();
        static readonly Dictionary<Peer, List<Lobby>> lists = new();

        static Lobby Find(CSteamID _id) => lobbies.FirstOrDefault(_l => _l.id == _id.m_SteamID);

        // creating a lobby enters it
        public static void CreateLobby(ELobbyType _type, int _maxMembers)
        {
            // Lobby type and member limit are ignored here, so any number of peers can join,
            // whereas Steam enforces the given maximum.
            var _lobby = new Lobby { id = 109775240000000001UL + (ulong)lobbies.Count };
            _lobby.members.Add(Peer.Current);
            lobbies.Add(_lobby);
            Callback<LobbyCreated_t>.Raise(Peer.Current, new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = _lobby.id });
            Callback<LobbyEnter_t>.Raise(Peer.Current, new LobbyEnter_t { m_ulSteamIDLobby = _lobby.id });
        }

        public static bool SetLobbyData(CSteamID _lobby, string _key, string _value)
        {
            Lobby _l = Find(_lobby);
            if (_l == null) return false;
            _l.data[_key] = _value;
            return true;
        }

        public static string GetLobbyData(CSteamID _lobby, string _key) => Find(_lobby)?.data.GetValueOrDefault(_key) ?? "";

        public static void JoinLobby(CSteamID _lobby)
        {
            Lobby _l = Find(_lobby);
            if (_l == null) return;
            if (!_l.members.Contains(Peer.Current)) _l.members.Add(Peer.Current);
            Callback<LobbyEnter_t>.Raise(Peer.Current, new LobbyEnter_t { m_ulSteamIDLobby = _l.id });
        }

        /// <summary>
        /// The distance filter is ignored here, while Steam narrows the lobby list by distance.
        /// </summary>
        public static void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter _filter) { }

        public static void RequestLobbyList()
        {
            lists[Peer.Current] = lobbies.Where(_l => _l.members.Any(_m => !_m.closed)).ToList();
            Callback<LobbyMatchList_t>.Raise(Peer.Current, new LobbyMatchList_t { m_nLobbiesMatching = (uint)lists[Peer.Current].Count });
        }

        public static CSteamID GetLobbyByIndex(int _index) => new CSteamID(lists[Peer.Current][_index].id);

        public static bool RequestLobbyData(CSteamID _lobby)
        {
            Callback<LobbyDataUpdate_t>.Raise(Peer.Current, new LobbyDataUpdate_t { m_ulSteamIDLobby = _lobby.m_SteamID });
            return true;
        }

        // an invite accepted in Steam's overlay: the invited peer is asked to join the lobby that the inviter is in
        public static void Invite(Peer _from, Peer _to)
        {
            Lobby _lobby = lobbies.LastOrDefault(_l => _l.members.Contains(_from));
            if (_lobby == null) return;
            Callback<GameLobbyJoinRequested_t>.Raise(_to, new GameLobbyJoinRequested_t { m_steamIDLobby = new CSteamID(_lobby.id) });
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => new CSteamID(Peer.Current.steamId);
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => Peer.Current.name;
        public static int GetFriendCount(EFriendFlags _flags) => Peer.Current.friends.Count;
        public static CSteamID GetFriendByIndex(int _index, EFriendFlags _flags) => new CSteamID(Peer.Current.friends[_index].steamId);
        public static string GetFriendPersonaName(CSteamID _friend) => Peer.All.FirstOrDefault(_p => _p.steamId == _friend.m_SteamID)?.name ?? "";
    }
}
