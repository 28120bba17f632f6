// Stand-in for Mirror networking: a host (server plus local client) and clients, all peers of this process.
// The weaver stand-in (stubs/Weaver) makes each [Command], [ClientRpc] and [TargetRpc] call NetworkBehaviour.Send;
// a sent call is delivered on the next frame, as a copy, to the receiving peer's component of the same type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public class CommandAttribute : Attribute { public bool requiresAuthority = true; }
    public class ClientRpcAttribute : Attribute { }
    public class TargetRpcAttribute : Attribute { }
    public class ServerAttribute : Attribute { }
    public class ClientAttribute : Attribute { }

    public class NetworkConnection
    {
        public int connectionId;
        internal Peer peer;
        internal NetworkServer server;
    }

    public class NetworkConnectionToClient : NetworkConnection { }

    public class NetworkServer
    {
        static readonly Dictionary<Peer, NetworkServer> hosted = new();
        static readonly Dictionary<string, NetworkServer> byAddress = new();
        internal static readonly Dictionary<Peer, NetworkConnectionToClient> clients = new();

        internal Peer host;
        internal NetworkManager manager;
        internal string address;
        internal readonly List<NetworkConnectionToClient> connections = new();
        int nextId;

        public static bool active => IsHost(Peer.Current);
        internal static bool IsHost(Peer _peer) => _peer != null && hosted.ContainsKey(_peer);

        internal static void Start(NetworkManager _manager)
        {
            var _server = new NetworkServer { host = Peer.Current, manager = _manager, address = SteamUser.GetSteamID().ToString() };
            hosted[_server.host] = _server;
            byAddress[_server.address] = _server;
            _server.Accept(_server.host);
        }

        internal static NetworkServer Find(string _address) => byAddress.GetValueOrDefault(_address ?? "");

        internal void Accept(Peer _peer)
        {
            var _conn = new NetworkConnectionToClient { connectionId = nextId++, peer = _peer, server = this };
            connections.Add(_conn);
            clients[_peer] = _conn;
        }

        internal void Stop()
        {
            hosted.Remove(host);
            byAddress.Remove(address);
            foreach (NetworkConnectionToClient _conn in connections) clients.Remove(_conn.peer);
            connections.Clear();
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => NetworkServer.IsHost(gameObject.peer);

        // called by the woven method in place of its body (moved to UserCode_<name>)
        protected void Send(string _kind, string _name, object[] _args)
        {
            if (!NetworkServer.clients.TryGetValue(gameObject.peer, out NetworkConnectionToClient _own)) return;
            NetworkServer _server = _own.server;
            MethodInfo _method = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(_m => _m.Name == "UserCode_" + _name && _m.GetParameters().Length == _args.Length);
            object[] _copy = _args.Select(Copy).ToArray();
            ParameterInfo[] _parameters = _method.GetParameters();

            if (_kind == "Command")
            {
                if (_parameters.Length > 0 && _parameters[^1].ParameterType == typeof(NetworkConnectionToClient)) _copy[^1] = _own;
                Deliver(_server.host, _method, _copy);
            }
            else if (_kind == "ClientRpc")
            {
                foreach (NetworkConnectionToClient _conn in _server.connections) Deliver(_conn.peer, _method, _copy);
            }
            else if (_args[0] is NetworkConnection _target)
            {
                // A TargetRpc is delivered only when its first argument is a connection; Mirror
                // would instead send a call without one to the object's owner.
                Deliver(_target.peer, _method, _copy);
            }
        }

        void Deliver(Peer _peer, MethodInfo _method, object[] _args)
        {
            Type _type = GetType();
            Loop.Post(_peer, () =>
            {
                if (!NetworkServer.clients.ContainsKey(_peer)) return;
                // The call goes to the first live component of the same type in the receiving
                // peer's scene, while Mirror routes it to the same networked object by its netId.
                Component _target = _peer.scene.SelectMany(_g => _g.Descendants()).SelectMany(_g => _g.components)
                    .FirstOrDefault(_c => _c.GetType() == _type && !_c.destroyed);
                if (_target != null) _method.Invoke(_target, _args);
            });
        }

        // what crosses the network is a copy: arrays and [Serializable] classes are copied field by field
        static object Copy(object _value)
        {
            if (_value == null || _value is string || _value is NetworkConnection || _value.GetType().IsValueType) return _value;
            if (_value is Array _array)
            {
                var _new = Array.CreateInstance(_array.GetType().GetElementType(), _array.Length);
                for (int i = 0; i < _array.Length; i++) _new.SetValue(Copy(_array.GetValue(i)), i);
                return _new;
            }
            object _copy = Activator.CreateInstance(_value.GetType());
            foreach (FieldInfo _f in _value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                _f.SetValue(_copy, Copy(_f.GetValue(_value)));
            return _copy;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public string networkAddress = "localhost";
        public int maxConnections = 100;

        public void StartHost()
        {
            NetworkServer.Start(this);
            SceneManager.LoadScene(1);
        }

        public void StartClient()
        {
            Peer _peer = gameObject.peer;
            string _address = networkAddress;
            Loop.Post(_peer, () =>
            {
                NetworkServer _server = NetworkServer.Find(_address);
                if (_server == null || _server.connections.Count >= maxConnections)
                {
                    Debug.Log("Connection failed: " + _address);
                    SceneManager.LoadScene(0);
                    return;
                }
                _server.Accept(_peer);
                SceneManager.LoadScene(1);
            });
        }

        public void StopHost()
        {
            if (!NetworkServer.clients.TryGetValue(gameObject.peer, out NetworkConnectionToClient _own)) return;
            foreach (NetworkConnectionToClient _conn in _own.server.connections.Where(_c => _c.peer != gameObject.peer).ToList())
                Loop.Post(_conn.peer, () => SceneManager.LoadScene(0));
            _own.server.Stop();
            SceneManager.LoadScene(0);
        }

        public void StopClient()
        {
            if (!NetworkServer.clients.Remove(gameObject.peer, out NetworkConnectionToClient _own)) return;
            NetworkServer _server = _own.server;
            Loop.Post(_server.host, () =>
            {
                if (!_server.connections.Remove(_own)) return;
                _server.manager.OnServerDisconnect(_own);
            });
            SceneManager.LoadScene(0);
        }

        /// <summary>
        /// Empty in this stub, unlike Mirror, whose default destroys the disconnected connection's
        /// player objects.
        /// </summary>
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn) { }
    }
}
