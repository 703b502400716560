using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using EmberLib.Framing;
using EmberLib.Glow;
using PRIRORIO.Plugins.Truck.Core.Logger;

namespace EmberPlus.Core
{
    public class EmberDataEventArgs : EventArgs
    {
    }

    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// Ember+ consumer of the device's provider over TCP (S101 frames). It connects when made;
    /// when that fails Isconnected stays false and Notification tells why. GetData walks the tree:
    /// it asks for the root's directory and then for the directory of every node that arrives
    /// without children. Each message is merged into one element tree, and once a message leaves
    /// no node to expand, EmberDataEvent is raised with the list of the root's elements as sender.
    /// Events are raised on the receiving thread.
    /// </summary>
    public class EmberPlusConsumer
    {
        /// <summary>
        /// Closed by Disconnected and never reopened, so a lost connection needs a new consumer.
        /// </summary>
        private readonly TcpClient _client = new TcpClient();
        private readonly Element _root = Element.CreateRoot();
        private readonly S101Decoder _decoder = new S101Decoder();
        /// <summary>
        /// Keep-alive replies from the receive thread and SendData from callers share the stream.
        /// The lock keeps their frames from interleaving.
        /// </summary>
        private readonly object _sendLock = new object();
        private NetworkStream _stream;

        public event EventHandler<EmberDataEventArgs> EmberDataEvent;

        public event EventHandler<NotificationEventArgs> Notification;

        public bool Isconnected { get; private set; }

        public EmberPlusConsumer(string host, int port)
        {
            _decoder.MessageReceived += OnMessage;
            _decoder.KeepAliveReceived += command =>
            {
                // Only a request is answered; other keep-alive commands are ignored.
                if (command == S101.KeepAliveRequest) Write(S101.EncodeKeepAlive(S101.KeepAliveResponse));
            };
            try
            {
                _client.Connect(host, port);
                _stream = _client.GetStream();
                // Set before the receive thread starts, so a failure on that thread can clear it
                // through Disconnected.
                Isconnected = true;
                // Background, so an open connection does not keep the process alive.
                new Thread(Receive) { IsBackground = true, Name = "EmberPlusConsumer " + host }.Start();
            }
            catch (Exception ex)
            {
                // Raised inside the constructor before anyone could subscribe, so only the log
                // records this failure. Callers must check Isconnected.
                Notify(string.Format("Can't connect to the Ember+ provider {0}:{1}: {2}", host, port, ex.Message));
            }
        }

        public void GetData()
        {
            var root = GlowRootElementCollection.CreateRoot();
            root.Insert(new GlowCommand(GlowCommandType.GetDirectory));
            SendData(root);
        }

        /// <summary>
        /// Sends the container to the device; throws when the write fails.
        /// </summary>
        public void SendData(GlowContainer container)
        {
            Write(S101.EncodeMessage(container.Encode()));
        }

        private void Write(byte[] frame)
        {
            try
            {
                lock (_sendLock)
                {
                    _stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception ex)
            {
                Disconnected("Ember+ send failed: " + ex.Message);
                // Rethrown after marking the consumer disconnected, so the caller still sees the
                // failure.
                throw;
            }
        }

        private void Receive()
        {
            var buffer = new byte[4096];
            try
            {
                int count;
                // Read returns 0 when the provider closes the socket cleanly. An abort throws
                // instead.
                while ((count = _stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    _decoder.Feed(buffer, count);
                }
                Disconnected("The Ember+ provider closed the connection.");
            }
            catch (Exception ex)
            {
                // After a failed send has closed the client, Read throws here as well.
                // Disconnected then returns early because Isconnected is already false.
                Disconnected("Ember+ connection lost: " + ex.Message);
            }
        }

        private void OnMessage(byte[] payload)
        {
            GlowContainer container;
            try
            {
                container = GlowContainer.Decode(payload);
            }
            catch (Exception ex)
            {
                LogWritter.Error("EmberPlusConsumer: bad message from the provider: {0}", ex.Message);
                return;
            }
            List<Element> elements;
            lock (_root)
            {
                container.Accept(_root, null);
                // Copied under the lock, so later merges do not change which elements the event's
                // list holds.
                elements = new List<Element>(_root.Children);
            }

            var expand = GlowRootElementCollection.CreateRoot();
            // A node arriving without children has not been expanded yet. A node that came with
            // children is not asked for again.
            foreach (var node in ((GlowRootElementCollection)container).Elements.OfType<GlowQualifiedNode>().Where(node => node.Children == null))
            {
                // One GetDirectory per such node, all sent together in one message.
                var request = new GlowQualifiedNode(node.Path) { Children = new GlowElementCollection(GlowTags.Parameter.Children) };
                request.Children.Insert(new GlowCommand(GlowCommandType.GetDirectory));
                expand.Insert(request);
            }
            if (expand.Elements.Any())
            {
                // A failing send here throws on the receive thread and ends Receive through its
                // catch.
                SendData(expand);
            }
            else if (EmberDataEvent != null)
            {
                // Fires for every message that leaves nothing to expand, so it can fire more than
                // once per GetData.
                EmberDataEvent(elements, new EmberDataEventArgs());
            }
        }

        private void Disconnected(string message)
        {
            // Makes disconnecting idempotent, so Notification reports a lost connection once.
            if (!Isconnected) return;
            Isconnected = false;
            _client.Close();
            Notify(message);
        }

        private void Notify(string message)
        {
            LogWritter.Info("EmberPlusConsumer: {0}", message);
            if (Notification != null)
            {
                Notification(this, new NotificationEventArgs(message));
            }
        }
    }
}
