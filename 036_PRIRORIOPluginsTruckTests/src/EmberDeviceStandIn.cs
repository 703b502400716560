using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EmberLib.Framing;
using EmberLib.Glow;

namespace PRIRORIO.Plugins.Truck.Tests
{
    /// <summary>
    /// Test helper standing in for the MultiReview device's Ember+ provider on 127.0.0.1: it keeps
    /// a tree of qualified nodes with one parameter each, answers GetDirectory on the root (nodes
    /// without children) and on a node (the node with its parameters), and takes parameter values
    /// sent to it, answering with the changed node.
    /// </summary>
    internal sealed class EmberDeviceStandIn : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port. Port reads it back after Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<GlowQualifiedNode> _nodes;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        public EmberDeviceStandIn(GlowContainer tree)
        {
            // The tree must be a GlowRootElementCollection, and only its qualified nodes are kept.
            // These are the caller's node objects, so values set through Answer change them in
            // place.
            _nodes = ((GlowRootElementCollection)tree).Elements.OfType<GlowQualifiedNode>().ToList();
            _listener.Start();
            // A background thread keeps a blocked AcceptTcpClient from holding the process open.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// number is the first element of a node's path. The value is the Description of the node's
        /// first parameter. First throws when no node matches.
        /// </summary>
        public string Value(int number)
        {
            // Answer runs on client threads while tests call Value, so both take this lock.
            lock (_nodes)
            {
                return _nodes.First(node => node.Path[0] == number).Children.Elements.OfType<GlowParameter>().First().Description;
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    lock (_clients)
                    {
                        _clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            var decoder = new S101Decoder();
            var stream = client.GetStream();
            decoder.MessageReceived += payload =>
            {
                var reply = Answer((GlowRootElementCollection)GlowContainer.Decode(payload));
                // A request that matches nothing gets no frame at all.
                if (reply.Elements.Any())
                {
                    var frame = S101.EncodeMessage(reply.Encode());
                    stream.Write(frame, 0, frame.Length);
                }
            };
            var buffer = new byte[4096];
            try
            {
                int count;
                // Read returns 0 when the peer closes. Close in Dispose makes Read throw, and the
                // catch below ends the thread.
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    decoder.Feed(buffer, count);
                }
            }
            catch (Exception)
            {
            }
        }

        private GlowRootElementCollection Answer(GlowRootElementCollection request)
        {
            var reply = GlowRootElementCollection.CreateRoot();
            lock (_nodes)
            {
                foreach (var element in request.Elements)
                {
                    if (element is GlowCommand && ((GlowCommand)element).Number == GlowCommandType.GetDirectory)
                    {
                        // Any GetDirectory is answered with every node, copied without children,
                        // so only path, identifier and description go back.
                        _nodes.ForEach(node => reply.Insert(new GlowQualifiedNode(node.Path) { Identifier = node.Identifier, Description = node.Description }));
                        continue;
                    }
                    var asked = element as GlowQualifiedNode;
                    var node = asked == null ? null : _nodes.FirstOrDefault(n => n.Path.SequenceEqual(asked.Path));
                    // Unknown paths and nodes sent without children are ignored.
                    if (node == null || asked.Children == null) continue;
                    foreach (var parameter in asked.Children.Elements.OfType<GlowParameter>())
                    {
                        node.Children.Elements.OfType<GlowParameter>().First(p => p.Number == parameter.Number).Description = parameter.Description;
                    }
                    // The stored node goes back with all its parameters, not only the changed
                    // ones.
                    reply.Insert(node);
                }
            }
            return reply;
        }

        public void Dispose()
        {
            // Stopping the listener first ends Accept, so no client is added while the list is
            // closed.
            _listener.Stop();
            lock (_clients)
            {
                _clients.ForEach(client => client.Close());
                _clients.Clear();
            }
        }
    }
}
