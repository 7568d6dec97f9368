// Stand-in replacement for MQTTnet 4, written for this project: a small MQTT 3.1.1 client over plain TCP.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Formatter;
using MQTTnet.Packets;
using MQTTnet.Protocol;

namespace MQTTnet.Client
{
    /// <summary>
    /// IMqttClient here has only IsConnected, ConnectAsync and PublishAsync; MQTTnet's interface
    /// also declares SubscribeAsync, DisconnectAsync and the connection and message events, which
    /// in this stub are the internal SubscribeAsync, DisconnectAsync, MessageReceived and Closed
    /// members of MqttClient.
    /// </summary>
    public interface IMqttClient
    {
        bool IsConnected { get; }
        /// <summary>
        /// Returns a plain Task, where MQTTnet returns a MqttClientConnectResult; a refused CONNACK
        /// comes out here as an IOException.
        /// </summary>
        Task ConnectAsync(MqttClientOptions options, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns a plain Task, where MQTTnet returns a MqttClientPublishResult; publishing while
        /// disconnected throws InvalidOperationException here instead of MQTTnet's
        /// MqttClientNotConnectedException.
        /// </summary>
        Task PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken = default);
    }

    public sealed class MqttClientOptions
    {
        /// <summary>
        /// ClientId starts empty in this stub, whereas MQTTnet fills it with a random GUID string,
        /// so a caller that never calls WithClientId sends a zero-length id in CONNECT.
        /// </summary>
        internal string ClientId = "", Server, UserName, Password;
        internal int Port = 1883;
        internal bool CleanSession = true;
        /// <summary>
        /// KeepAlivePeriod always stays at 15 seconds here, since this builder has no
        /// WithKeepAlivePeriod as MQTTnet's does.
        /// </summary>
        internal TimeSpan KeepAlivePeriod = TimeSpan.FromSeconds(15), Timeout = TimeSpan.FromSeconds(10);
    }

    public sealed class MqttClientOptionsBuilder
    {
        readonly MqttClientOptions options = new MqttClientOptions();

        public MqttClientOptionsBuilder WithClientId(string value) { options.ClientId = value ?? ""; return this; }
        // The host is trimmed because the callers read it from text files.
        public MqttClientOptionsBuilder WithTcpServer(string host, int? port = null) { options.Server = host?.Trim(); options.Port = port ?? 1883; return this; }
        public MqttClientOptionsBuilder WithCleanSession(bool value = true) { options.CleanSession = value; return this; }
        public MqttClientOptionsBuilder WithCredentials(string username, string password) { options.UserName = username; options.Password = password; return this; }
        /// <summary>How long to wait for the TCP connect + CONNACK, PUBACK/PUBCOMP and SUBACK.</summary>
        public MqttClientOptionsBuilder WithTimeout(TimeSpan value) { options.Timeout = value; return this; }
        public MqttClientOptions Build() => options;
    }

    /// <summary>
    /// Carries no ConnectResult, unlike MQTTnet's class of this name.
    /// </summary>
    public sealed class MqttClientConnectedEventArgs : EventArgs { }

    /// <summary>
    /// Holds only ClientWasConnected and Exception; MQTTnet's version also reports a disconnect
    /// reason and the connect result.
    /// </summary>
    public sealed class MqttClientDisconnectedEventArgs : EventArgs
    {
        internal MqttClientDisconnectedEventArgs(bool clientWasConnected, Exception exception) { ClientWasConnected = clientWasConnected; Exception = exception; }
        public bool ClientWasConnected { get; }
        public Exception Exception { get; }
    }

    /// <summary>
    /// Only the message is carried, with no ClientId or AutoAcknowledge, and incoming QoS 1 and 2
    /// messages are acknowledged as soon as MessageReceived returns, so the acknowledgement cannot
    /// be deferred as it can in MQTTnet.
    /// </summary>
    public sealed class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        internal MqttApplicationMessageReceivedEventArgs(MqttApplicationMessage message) { ApplicationMessage = message; }
        public MqttApplicationMessage ApplicationMessage { get; }
    }

    /// <summary>One instance serves one connection; create a new client to connect again (as the callers do).</summary>
    sealed class MqttClient : IMqttClient
    {
        readonly ConcurrentDictionary<int, TaskCompletionSource<byte[]>> pending = new ConcurrentDictionary<int, TaskCompletionSource<byte[]>>();
        readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        readonly CancellationTokenSource life = new CancellationTokenSource();
        readonly TaskCompletionSource<MqttClientDisconnectedEventArgs> closed =
            new TaskCompletionSource<MqttClientDisconnectedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
        MqttClientOptions options;
        TcpClient tcp;
        Stream stream;
        int used, closing, packetId, lastReceived, lastPing;
        volatile bool connected;

        /// <summary>Called on the receive thread for every incoming PUBLISH; must not block.</summary>
        internal Action<MqttApplicationMessage> MessageReceived;

        /// <summary>Completes once when the connection is gone (error, broker close or DisconnectAsync).</summary>
        internal Task<MqttClientDisconnectedEventArgs> Closed => closed.Task;

        public bool IsConnected => connected;

        public async Task ConnectAsync(MqttClientOptions options, CancellationToken cancellationToken = default)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (string.IsNullOrEmpty(options.Server)) throw new ArgumentException("No MQTT server was set (WithTcpServer).");
            if (Interlocked.Exchange(ref used, 1) != 0) throw new InvalidOperationException("This MQTT client was already used; create a new one.");
            this.options = options;
            tcp = new TcpClient { NoDelay = true };
            try
            {
                var (header, body) = await WithTimeout(HandshakeAsync(), cancellationToken).ConfigureAwait(false);
                if (header != 0x20 || body.Length < 2) throw new IOException("The broker did not answer CONNECT with CONNACK.");
                if (body[1] != 0)
                    throw new IOException("The broker refused the connection: " + (body[1] < ConnackText.Length ? ConnackText[body[1]] : "code " + body[1]) + ".");
            }
            catch (Exception ex) { Close(ex); throw; }
            lastReceived = lastPing = Environment.TickCount;
            connected = Volatile.Read(ref closing) == 0;
            if (!connected) throw new IOException("The connection was closed during CONNECT.");
            _ = Task.Run(ReceiveLoopAsync);
            _ = Task.Run(KeepAliveLoopAsync);
        }

        public async Task PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken = default)
        {
            var m = applicationMessage ?? throw new ArgumentNullException(nameof(applicationMessage));
            if (string.IsNullOrEmpty(m.Topic)) throw new ArgumentException("The message has no topic.");
            if (!connected) throw new InvalidOperationException("The MQTT client is not connected.");
            int qos = (int)m.QualityOfServiceLevel & 3;
            int id = qos > 0 ? NextPacketId() : 0;
            var parts = new List<byte[]> { Str(m.Topic) };
            if (qos > 0) parts.Add(U16(id));
            parts.Add(m.Payload ?? new byte[0]);
            var packet = Packet(0x30 | qos << 1 | (m.Retain ? 1 : 0), parts.ToArray());
            if (qos == 0)
                await SendAsync(packet).ConfigureAwait(false);
            else
                await RequestAsync(id, packet, cancellationToken).ConfigureAwait(false); // PUBACK, or PUBREC for QoS 2
            if (qos == 2)
                await RequestAsync(id, Packet(0x62, U16(id)), cancellationToken).ConfigureAwait(false); // PUBREL -> PUBCOMP
        }

        internal async Task SubscribeAsync(ICollection<MqttTopicFilter> filters, CancellationToken cancellationToken)
        {
            if (filters.Count == 0) return;
            if (!connected) throw new InvalidOperationException("The MQTT client is not connected.");
            int id = NextPacketId();
            var parts = new List<byte[]> { U16(id) };
            foreach (var f in filters) { parts.Add(Str(f.Topic)); parts.Add(new[] { (byte)f.QualityOfServiceLevel }); }
            var suback = await RequestAsync(id, Packet(0x82, parts.ToArray()), cancellationToken).ConfigureAwait(false);
            // A rejected filter (return code 0x80) throws here, whereas MQTTnet reports per-filter
            // result codes in its subscribe result without throwing.
            for (int i = 2; i < suback.Length; i++)
                if (suback[i] == 0x80) throw new InvalidOperationException("The broker rejected a subscription.");
        }

        internal async Task DisconnectAsync()
        {
            if (connected)
                try { await SendAsync(new byte[] { 0xE0, 0 }).ConfigureAwait(false); } catch { }
            Close(null);
        }

        async Task<(int, byte[])> HandshakeAsync()
        {
            await tcp.ConnectAsync(options.Server, options.Port).ConfigureAwait(false);
            stream = tcp.GetStream();
            bool user = options.UserName != null, pass = user && options.Password != null;
            int flags = (options.CleanSession ? 0x02 : 0) | (user ? 0x80 : 0) | (pass ? 0x40 : 0);
            int keepAlive = (int)Math.Min(65535, Math.Max(0, options.KeepAlivePeriod.TotalSeconds));
            var parts = new List<byte[]>
            {
                Str("MQTT"), new[] { (byte)MqttProtocolVersion.V311, (byte)flags }, U16(keepAlive), Str(options.ClientId)
            };
            if (user) parts.Add(Str(options.UserName));
            if (pass) parts.Add(Str(options.Password));
            await SendAsync(Packet(0x10, parts.ToArray())).ConfigureAwait(false);
            return await ReadPacketAsync().ConfigureAwait(false);
        }

        async Task ReceiveLoopAsync()
        {
            try
            {
                while (true)
                {
                    var (header, body) = await ReadPacketAsync().ConfigureAwait(false);
                    lastReceived = Environment.TickCount;
                    switch (header & 0xF0)
                    {
                        case 0x30: await OnPublishAsync(header, body).ConfigureAwait(false); break;
                        case 0x40: // PUBACK
                        case 0x50: // PUBREC
                        case 0x70: // PUBCOMP
                        case 0x90: // SUBACK
                            if (pending.TryRemove(body[0] << 8 | body[1], out var waiter)) waiter.TrySetResult(body);
                            break;
                        case 0x60: await SendAsync(Packet(0x70, U16(body[0] << 8 | body[1]))).ConfigureAwait(false); break; // PUBREL -> PUBCOMP
                    }
                }
            }
            catch (Exception ex) { Close(ex); }
        }

        async Task OnPublishAsync(int header, byte[] body)
        {
            int qos = (header >> 1) & 3;
            int topicLength = body[0] << 8 | body[1];
            string topic = Encoding.UTF8.GetString(body, 2, topicLength);
            int pos = 2 + topicLength, id = 0;
            if (qos > 0) { id = body[pos] << 8 | body[pos + 1]; pos += 2; }
            var payload = new byte[body.Length - pos];
            Buffer.BlockCopy(body, pos, payload, 0, payload.Length);
            MessageReceived?.Invoke(new MqttApplicationMessage
            {
                Topic = topic, Payload = payload, QualityOfServiceLevel = (MqttQualityOfServiceLevel)qos, Retain = (header & 1) != 0
            });
            if (qos == 1) await SendAsync(Packet(0x40, U16(id))).ConfigureAwait(false); // PUBACK
            if (qos == 2) await SendAsync(Packet(0x50, U16(id))).ConfigureAwait(false); // PUBREC
        }

        async Task KeepAliveLoopAsync()
        {
            long keepAlive = (long)options.KeepAlivePeriod.TotalMilliseconds;
            if (keepAlive <= 0) return;
            long deadAfter = keepAlive + (long)Math.Max(1000, Math.Min(int.MaxValue, options.Timeout.TotalMilliseconds));
            try
            {
                while (!life.IsCancellationRequested)
                {
                    await Task.Delay(500, life.Token).ConfigureAwait(false);
                    int now = Environment.TickCount;
                    if (unchecked(now - lastReceived) > deadAfter)
                    {
                        Close(new TimeoutException("The broker did not answer PINGREQ in time."));
                        return;
                    }
                    if (unchecked(now - lastPing) >= keepAlive - 500) // checked every 500 ms; never later than the period
                    {
                        lastPing = now;
                        await SendAsync(new byte[] { 0xC0, 0 }).ConfigureAwait(false); // PINGREQ
                    }
                }
            }
            catch (Exception ex) { Close(ex); }
        }

        async Task<byte[]> RequestAsync(int id, byte[] packet, CancellationToken cancellationToken)
        {
            var waiter = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending[id] = waiter;
            try
            {
                await SendAsync(packet).ConfigureAwait(false);
                return await WithTimeout(waiter.Task, cancellationToken).ConfigureAwait(false);
            }
            finally { pending.TryRemove(id, out _); }
        }

        async Task SendAsync(byte[] packet)
        {
            await writeLock.WaitAsync().ConfigureAwait(false);
            try { await stream.WriteAsync(packet, 0, packet.Length).ConfigureAwait(false); }
            catch (Exception ex)
            {
                Close(ex);
                throw new IOException("Sending to the MQTT broker failed: " + ex.Message, ex);
            }
            finally { writeLock.Release(); }
        }

        async Task<(int, byte[])> ReadPacketAsync()
        {
            int header = (await ReadExactAsync(1).ConfigureAwait(false))[0];
            int length = 0, shift = 0, b;
            do
            {
                if (shift > 21) throw new InvalidDataException("Malformed MQTT remaining length.");
                b = (await ReadExactAsync(1).ConfigureAwait(false))[0];
                length |= (b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            return (header, await ReadExactAsync(length).ConfigureAwait(false));
        }

        async Task<byte[]> ReadExactAsync(int count)
        {
            var buffer = new byte[count];
            for (int offset = 0; offset < count;)
            {
                int n = await stream.ReadAsync(buffer, offset, count - offset).ConfigureAwait(false);
                if (n <= 0) throw new EndOfStreamException("The broker closed the connection.");
                offset += n;
            }
            return buffer;
        }

        async Task<T> WithTimeout<T>(Task<T> task, CancellationToken cancellationToken)
        {
            var timeout = options.Timeout;
            if (timeout <= TimeSpan.Zero || timeout.TotalMilliseconds > int.MaxValue) timeout = System.Threading.Timeout.InfiniteTimeSpan;
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                var first = await Task.WhenAny(task, Task.Delay(timeout, cts.Token)).ConfigureAwait(false);
                cts.Cancel();
                if (first != task)
                {
                    var ignored = task.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                    cancellationToken.ThrowIfCancellationRequested();
                    throw new TimeoutException("The MQTT broker did not answer in time.");
                }
                return await task.ConfigureAwait(false);
            }
        }

        void Close(Exception reason)
        {
            if (Interlocked.Exchange(ref closing, 1) != 0) return;
            bool wasConnected = connected;
            connected = false;
            life.Cancel();
            try { tcp?.Close(); } catch { }
            foreach (var waiter in pending.Values)
                waiter.TrySetException(new IOException("The MQTT connection was closed.", reason));
            closed.TrySetResult(new MqttClientDisconnectedEventArgs(wasConnected, reason));
        }

        int NextPacketId() => (int)((uint)(Interlocked.Increment(ref packetId) - 1) % 65535u) + 1;

        static readonly string[] ConnackText =
            { "", "unacceptable protocol version", "client id rejected", "server unavailable", "bad user name or password", "not authorized" };

        static byte[] U16(int value) => new[] { (byte)(value >> 8), (byte)value };

        static byte[] Str(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? "");
            if (bytes.Length > 65535) throw new ArgumentException("MQTT string longer than 65535 bytes.");
            var result = new byte[bytes.Length + 2];
            Buffer.BlockCopy(U16(bytes.Length), 0, result, 0, 2);
            Buffer.BlockCopy(bytes, 0, result, 2, bytes.Length);
            return result;
        }

        static byte[] Packet(int header, params byte[][] parts)
        {
            int length = 0;
            foreach (var p in parts) length += p.Length;
            if (length > 268435455) throw new ArgumentException("MQTT packet too large.");
            var ms = new MemoryStream(length + 5);
            ms.WriteByte((byte)header);
            do
            {
                int digit = length & 0x7F;
                length >>= 7;
                ms.WriteByte((byte)(length > 0 ? digit | 0x80 : digit));
            } while (length > 0);
            foreach (var p in parts) ms.Write(p, 0, p.Length);
            return ms.ToArray();
        }
    }
}
