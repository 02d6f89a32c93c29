// Stand-in for SQL Server: the TDS side. PRELOGIN, TLS carried in PRELOGIN packets, LOGIN7, SQL batches,
// RPC sp_executesql with parameters and attention, answered from the Engine. Protocol notes:
// shared/notes/tds.md.
using System.Globalization;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Numerics;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public sealed class TdsServer : IDisposable
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly TcpListener listener;
        private readonly Engine engine;
        private readonly X509Certificate2 certificate;
        private readonly TextWriter log;

        private TdsServer(int port, Engine engine, TextWriter log)
        {
            this.engine = engine;
            this.log = log;
            certificate = CreateCertificate();
            // Listens only on the loopback address, whereas SQL Server listens on the network
            // addresses it is configured for.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>Runs the scripts (as sqlcmd -i would), then serves on 127.0.0.1:port (0 picks a free port).</summary>
        public static TdsServer Start(int port, string dataFolder, IEnumerable<string> scripts, TextWriter log = null)
        {
            var engine = new Engine(dataFolder);
            foreach (string script in scripts)
                RunScript(engine, script, log);
            var server = new TdsServer(port, engine, log ?? TextWriter.Null);
            Task.Run(server.AcceptLoop);
            return server;
        }

        public static void RunScript(Engine engine, string file, TextWriter log)
        {
            using var session = new Session();
            foreach (string batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                try
                {
                    engine.Execute(session, batch, null);
                }
                catch (Exception ex)
                {
                    log?.WriteLine($"{Path.GetFileName(file)}: {ex.Message}");
                }
            }
        }

        public void Dispose() => listener.Stop();

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                client.NoDelay = true;
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            Session session = null;
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    var wrapper = new PreLoginStream(stream);
                    var (type, payload) = ReadMessage(stream);
                    if (type != 0x12)
                        return;
                    byte encryption = PreLoginOption(payload, 0x01) ?? 2;
                    byte mars = PreLoginOption(payload, 0x04) ?? 0;
                    // A client asking for ENCRYPT_OFF gets ENCRYPT_ON back, so the whole session
                    // stays under TLS. SQL Server without forced encryption answers OFF and
                    // encrypts only the LOGIN7 exchange. The handshake below also allows TLS 1.2
                    // alone.
                    Write(stream, 0x04, PreLoginReply(encryption == 2 ? (byte)2 : (byte)1, mars));
                    if (encryption != 2)
                    {
                        var ssl = new SslStream(wrapper, false);
                        ssl.AuthenticateAsServer(new SslServerAuthenticationOptions
                        {
                            ServerCertificate = certificate,
                            EnabledSslProtocols = SslProtocols.Tls12,
                            ClientCertificateRequired = false
                        });
                        wrapper.Handshaking = false;
                        stream = ssl;
                    }

                    (type, payload) = ReadMessage(stream);
                    if (type != 0x10)
                        return;
                    int packetSize = BitConverter.ToInt32(payload, 8);
                    // The user name and password in LOGIN7 are never checked. A login fails here
                    // only when the engine cannot open the requested database, while SQL Server
                    // verifies the credentials themselves.
                    string database = LoginString(payload, 68);
                    var reply = new TokenWriter();
                    try
                    {
                        session = engine.Open(database);
                    }
                    catch (SqlError ex)
                    {
                        reply.Error(ex.Number, ex.Message, 11);
                        reply.Error(18456, "Login failed for user '" + LoginString(payload, 40) + "'.", 14);
                        reply.Done(0xFD, 0x02, 0, 0);
                        Write(stream, 0x04, reply.ToArray(), packetSize);
                        return;
                    }
                    reply.EnvChange(1, session.Catalog, "master");
                    reply.EnvChangeBytes(7, Collation, Array.Empty<byte>());
                    reply.EnvChange(2, "us_english", "");
                    reply.LoginAck();
                    // Whatever packet size the client asks for is granted unchanged.
                    reply.EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
                    reply.Done(0xFD, 0, 0, 0);
                    Write(stream, 0x04, reply.ToArray(), packetSize);

                    if (mars == 1)
                    {
                        ServeSmp(stream, session, packetSize);
                        return;
                    }
                    while (true)
                    {
                        (type, payload) = ReadMessage(stream);
                        if (type == 0)
                            return;
                        Write(stream, 0x04, Respond(session, type, payload), packetSize);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (AuthenticationException)
            {
            }
            catch (Exception ex)
            {
                log.WriteLine("SQL Server stand-in: " + ex.Message);
            }
            finally
            {
                session?.Dispose();
            }
        }

        /// <summary>The reply tokens to one request message.</summary>
        private byte[] Respond(Session session, byte type, byte[] payload)
        {
            var response = new TokenWriter();
            switch (type)
            {
                case 0x01:
                    Batch(session, Encoding.Unicode.GetString(payload, AllHeadersLength(payload), payload.Length - AllHeadersLength(payload)), null, response, 0xFD);
                    break;
                case 0x03:
                    Rpc(session, payload, response);
                    break;
                case 0x06:
                    response.Done(0xFD, 0x20, 0, 0);
                    break;
                case 0x0E:
                    Transaction(session, payload, response);
                    break;
                default:
                    response.Error(50000, $"Request type {type} is not served by this stand-in.", 16);
                    response.Done(0xFD, 0x02, 0, 0);
                    break;
            }
            return response.ToArray();
        }

        private sealed class SmpSession
        {
            public uint Sent, Received, Window;
            public readonly MemoryStream In = new();
            public readonly Queue<byte[]> Out = new();
        }

        /// <summary>
        /// MARS: the SMP layer (16-byte header 0x53, flags SYN 1/ACK 2/FIN 4/DATA 8, session, length, sequence number,
        /// window). Each SMP session carries TDS messages of its own, all run on the one SQL session, answered in full at
        /// once and sent as the client's window allows, so a reader left open on one does not hold up another.
        /// </summary>
        private void ServeSmp(Stream stream, Session session, int packetSize)
        {
            var sessions = new Dictionary<ushort, SmpSession>();
            var header = new byte[16];
            while (ReadExactly(stream, header, 16))
            {
                byte flags = header[1];
                ushort id = BitConverter.ToUInt16(header, 2);
                var data = new byte[BitConverter.ToInt32(header, 4) - 16];
                if (!ReadExactly(stream, data, data.Length))
                    return;
                if (flags == 0x01)
                    sessions[id] = new SmpSession();
                if (!sessions.TryGetValue(id, out var smp))
                    continue;
                if (flags == 0x04)
                {
                    sessions.Remove(id);
                    continue;
                }
                smp.Window = BitConverter.ToUInt32(header, 12);
                if (flags == 0x08)
                {
                    smp.Received++;
                    SmpSend(stream, id, 0x02, smp, Array.Empty<byte>());
                    smp.In.Write(data, 8, data.Length - 8);
                    if ((data[1] & 0x01) != 0)
                    {
                        var reply = new MemoryStream();
                        Write(reply, 0x04, Respond(session, data[0], smp.In.ToArray()), packetSize);
                        smp.In.SetLength(0);
                        byte[] bytes = reply.ToArray();
                        for (int at = 0; at < bytes.Length; at += (bytes[at + 2] << 8) | bytes[at + 3])
                            smp.Out.Enqueue(bytes[at..(at + ((bytes[at + 2] << 8) | bytes[at + 3]))]);
                    }
                }
                while (smp.Out.Count > 0 && smp.Sent < smp.Window)
                {
                    smp.Sent++;
                    SmpSend(stream, id, 0x08, smp, smp.Out.Dequeue());
                }
            }
        }

        private static void SmpSend(Stream stream, ushort id, byte flags, SmpSession smp, byte[] data)
        {
            var packet = new byte[16 + data.Length];
            packet[0] = 0x53;
            packet[1] = flags;
            BitConverter.GetBytes(id).CopyTo(packet, 2);
            BitConverter.GetBytes(packet.Length).CopyTo(packet, 4);
            BitConverter.GetBytes(smp.Sent).CopyTo(packet, 8);
            BitConverter.GetBytes(smp.Received + 4).CopyTo(packet, 12);
            data.CopyTo(packet, 16);
            stream.Write(packet);
            stream.Flush();
        }

        private void Batch(Session session, string sql, IDictionary<string, object> parameters, TokenWriter response, byte doneToken)
        {
            try
            {
                var results = engine.Execute(session, sql, parameters);
                foreach (var result in results)
                {
                    bool last = result == results[^1];
                    if (result.Columns != null)
                    {
                        response.Columns(result.Columns);
                        foreach (var row in result.Rows)
                            response.Row(result.Columns, row);
                        response.Done(doneToken, (ushort)(0x10 | (last && doneToken == 0xFD ? 0 : 1)), 0xC1, result.Rows.Count);
                    }
                    else
                    {
                        ushort cmd = result.Verb switch { "INSERT" => 0xC3, "UPDATE" => 0xC5, "DELETE" => 0xC4, _ => 0 };
                        ushort status = (ushort)((cmd != 0 ? 0x10 : 0) | (last && doneToken == 0xFD ? 0 : 1));
                        response.Done(doneToken, status, cmd, Math.Max(result.RecordsAffected, 0));
                    }
                }
                if (results.Count == 0 && doneToken == 0xFD)
                    response.Done(0xFD, 0, 0, 0);
            }
            catch (Exception ex)
            {
                log.WriteLine($"Error {(ex as SqlError)?.Number ?? 50000}: {ex.Message}{Environment.NewLine}  in: {sql}");
                response.Error(ex is SqlError e ? e.Number : 50000, ex.Message, 16);
                response.Done(doneToken, (ushort)(doneToken == 0xFD ? 0x02 : 0x03), 0, 0);
            }
        }

        private void Transaction(Session session, byte[] payload, TokenWriter response)
        {
            int offset = AllHeadersLength(payload);
            ushort request = BitConverter.ToUInt16(payload, offset);
            // Every transaction gets the same descriptor, 1, where SQL Server hands out a distinct
            // descriptor for each transaction.
            byte[] descriptor = BitConverter.GetBytes(1L);
            using var cmd = session.Connection.CreateCommand();
            // Only begin, commit and rollback do anything. Any other transaction manager request,
            // such as a savepoint, is answered with a plain DONE and has no effect. The isolation
            // level and the transaction name carried in a begin request are ignored.
            switch (request)
            {
                case 5:
                    cmd.CommandText = "BEGIN";
                    cmd.ExecuteNonQuery();
                    response.EnvChangeBytes(8, descriptor, Array.Empty<byte>());
                    break;
                case 7:
                    cmd.CommandText = "COMMIT";
                    cmd.ExecuteNonQuery();
                    response.EnvChangeBytes(9, Array.Empty<byte>(), descriptor);
                    break;
                case 8:
                    cmd.CommandText = "ROLLBACK";
                    cmd.ExecuteNonQuery();
                    response.EnvChangeBytes(10, Array.Empty<byte>(), descriptor);
                    break;
            }
            response.Done(0xFD, 0, 0, 0);
        }

        private void Rpc(Session session, byte[] payload, TokenWriter response)
        {
            var r = new Reader(payload, AllHeadersLength(payload));
            ushort nameLength = r.U16();
            string proc = nameLength == 0xFFFF ? "#" + r.U16() : r.Chars(nameLength);
            // The RPC option flags are read and ignored.
            r.U16();
            var values = new List<(string Name, object Value)>();
            while (r.Position < payload.Length)
            {
                string name = r.Chars(r.U8());
                // Each parameter's status byte is skipped, so output parameters are never sent
                // back, unlike SQL Server, which returns them as RETURNVALUE tokens.
                r.U8();
                values.Add((name, r.Value()));
            }
            if ((proc == "#10" || proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) && values.Count > 0)
            {
                var parameters = values.Skip(2).ToDictionary(v => v.Name, v => v.Value, StringComparer.OrdinalIgnoreCase);
                // The first two parameters, the statement and its declaration list, are used only
                // as described here: the declarations are dropped and the values are passed by
                // name, so no type checking against the declarations takes place.
                Batch(session, (string)values[0].Value, parameters, response, 0xFF);
            }
            else
            {
                // Only sp_executesql, given by name or by its procedure id, is served. Any other
                // procedure, system or user, gets error 2812 even if SQL Server has it.
                response.Error(2812, $"Could not find stored procedure '{proc}'.", 16);
                response.Done(0xFF, 0x03, 0, 0);
            }
            // The return status is always 0, even after an error.
            response.ReturnStatus(0);
            response.Done(0xFE, 0, 0, 0);
        }

        private static int AllHeadersLength(byte[] payload) => payload.Length >= 4 ? BitConverter.ToInt32(payload, 0) : 0;

        private static string LoginString(byte[] login, int pairOffset)
        {
            int offset = BitConverter.ToUInt16(login, pairOffset);
            int length = BitConverter.ToUInt16(login, pairOffset + 2);
            return Encoding.Unicode.GetString(login, offset, length * 2);
        }

        private static byte? PreLoginOption(byte[] payload, byte token)
        {
            for (int i = 0; i < payload.Length && payload[i] != 0xFF; i += 5)
            {
                if (payload[i] == token)
                    return payload[(payload[i + 1] << 8) | payload[i + 2]];
            }
            return null;
        }

        private static byte[] PreLoginReply(byte encryption, byte mars)
        {
            byte[][] options = { new byte[] { 16, 0, 0x03, 0xE8, 0, 0 }, new[] { encryption }, new byte[] { 0 }, Array.Empty<byte>(), new[] { mars } };
            var ms = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                ms.Write(new[] { (byte)i, (byte)(offset >> 8), (byte)offset, (byte)(options[i].Length >> 8), (byte)options[i].Length });
                offset += options[i].Length;
            }
            ms.WriteByte(0xFF);
            foreach (var option in options)
                ms.Write(option);
            return ms.ToArray();
        }

        /// <summary>Reads one whole message (packets up to end-of-message); type 0 when the client has gone.</summary>
        private static (byte Type, byte[] Payload) ReadMessage(Stream stream)
        {
            var payload = new MemoryStream();
            var header = new byte[8];
            byte type;
            do
            {
                if (!ReadExactly(stream, header, 8))
                    return (0, null);
                type = header[0];
                int length = (header[2] << 8) | header[3];
                var body = new byte[length - 8];
                if (!ReadExactly(stream, body, body.Length))
                    return (0, null);
                payload.Write(body);
            } while ((header[1] & 0x01) == 0);
            return (type, payload.ToArray());
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }

        private static void Write(Stream stream, byte type, byte[] payload, int packetSize = 4096)
        {
            int chunk = Math.Max(512, packetSize) - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(chunk, payload.Length - offset);
                bool last = offset + length >= payload.Length;
                var packet = new byte[length + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(payload, offset, packet, 8, length);
                stream.Write(packet);
                offset += length;
            } while (offset < payload.Length);
            stream.Flush();
        }

        private static X509Certificate2 CreateCertificate()
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddDnsName("localhost");
            san.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(san.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
        }

        /// <summary>While the TLS handshake runs it travels inside PRELOGIN packets; afterwards TLS goes straight over TCP.</summary>
        private sealed class PreLoginStream : Stream
        {
            private readonly Stream inner;
            private byte[] pending = Array.Empty<byte>();
            private int pendingOffset;

            public PreLoginStream(Stream inner) => this.inner = inner;

            public bool Handshaking { get; set; } = true;

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (!Handshaking)
                    return inner.Read(buffer, offset, count);
                if (pendingOffset >= pending.Length)
                {
                    var header = new byte[8];
                    if (!TdsServer.ReadExactly(inner, header, 8))
                        return 0;
                    pending = new byte[((header[2] << 8) | header[3]) - 8];
                    pendingOffset = 0;
                    if (!TdsServer.ReadExactly(inner, pending, pending.Length))
                        return 0;
                }
                int n = Math.Min(count, pending.Length - pendingOffset);
                Buffer.BlockCopy(pending, pendingOffset, buffer, offset, n);
                pendingOffset += n;
                return n;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (!Handshaking)
                {
                    inner.Write(buffer, offset, count);
                    return;
                }
                var packet = new byte[count + 8];
                packet[0] = 0x12;
                packet[1] = 0x01;
                packet[2] = (byte)((count + 8) >> 8);
                packet[3] = (byte)(count + 8);
                Buffer.BlockCopy(buffer, offset, packet, 8, count);
                inner.Write(packet, 0, packet.Length);
            }

            public override void Flush() => inner.Flush();
            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }

        /// <summary>Reads RPC parameter values in their TYPE_INFO forms.</summary>
        private sealed class Reader
        {
            private readonly byte[] data;

            public Reader(byte[] data, int position)
            {
                this.data = data;
                Position = position;
            }

            public int Position { get; private set; }

            public byte U8() => data[Position++];

            public ushort U16()
            {
                Position += 2;
                return BitConverter.ToUInt16(data, Position - 2);
            }

            private byte[] Bytes(int count)
            {
                var bytes = data.AsSpan(Position, count).ToArray();
                Position += count;
                return bytes;
            }

            public string Chars(int count) => Encoding.Unicode.GetString(Bytes(count * 2));

            public object Value()
            {
                byte type = U8();
                switch (type)
                {
                    case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24:
                    {
                        U8();
                        int length = U8();
                        return length == 0 ? null : Fixed(type, Bytes(length));
                    }
                    case 0x6A: case 0x6C:
                    {
                        U8();
                        U8();
                        byte scale = U8();
                        int length = U8();
                        if (length == 0)
                            return null;
                        byte sign = U8();
                        var value = new BigInteger(Bytes(length - 1), isUnsigned: true);
                        decimal result = (decimal)value / (decimal)BigInteger.Pow(10, scale);
                        return sign == 1 ? result : -result;
                    }
                    case 0xE7: case 0xA7: case 0xA5:
                    {
                        ushort max = U16();
                        if (type != 0xA5)
                            Bytes(5);
                        byte[] bytes = max == 0xFFFF ? Plp() : Short();
                        if (bytes == null)
                            return null;
                        return type == 0xE7 ? Encoding.Unicode.GetString(bytes) : type == 0xA7 ? Encoding.Latin1.GetString(bytes) : bytes;
                    }
                    case 0x28:
                    {
                        int length = U8();
                        return length == 0 ? null : new DateTime(1, 1, 1).AddDays(Bytes(3).Select((b, i) => b << (8 * i)).Sum());
                    }
                    case 0x2A:
                    {
                        byte scale = U8();
                        int length = U8();
                        if (length == 0)
                            return null;
                        byte[] bytes = Bytes(length);
                        long time = 0;
                        for (int i = length - 4; i >= 0; i--)
                            time = (time << 8) | bytes[i];
                        int days = bytes[length - 3] | (bytes[length - 2] << 8) | (bytes[length - 1] << 16);
                        return new DateTime(1, 1, 1).AddDays(days).AddTicks(time * (long)Math.Pow(10, 7 - scale));
                    }
                    case 0x38: return BitConverter.ToInt32(Bytes(4));
                    case 0x7F: return BitConverter.ToInt64(Bytes(8));
                    case 0x32: return Bytes(1)[0] != 0;
                    case 0x3E: return BitConverter.ToDouble(Bytes(8));
                    case 0x3D: return Fixed(0x6F, Bytes(8));
                    default:
                        throw new SqlError(8016, $"Parameter type 0x{type:X2} is not served by this stand-in.");
                }
            }

            private static object Fixed(byte type, byte[] b) => type switch
            {
                0x26 => b.Length switch { 1 => (object)(int)b[0], 2 => (int)BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) },
                0x68 => b[0] != 0,
                0x6D => b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
                0x6F => b.Length == 4
                    ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                    : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0)),
                0x6E => (b.Length == 4 ? BitConverter.ToInt32(b) : ((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m,
                _ => new Guid(b)
            };

            private byte[] Short()
            {
                ushort length = U16();
                return length == 0xFFFF ? null : Bytes(length);
            }

            private byte[] Plp()
            {
                ulong total = BitConverter.ToUInt64(Bytes(8));
                if (total == ulong.MaxValue)
                    return null;
                var ms = new MemoryStream();
                uint chunk;
                while ((chunk = BitConverter.ToUInt32(Bytes(4))) != 0)
                    ms.Write(Bytes((int)chunk));
                return ms.ToArray();
            }
        }

        /// <summary>Builds a token stream: login tokens, COLMETADATA, ROW, DONE, ERROR.</summary>
        private sealed class TokenWriter
        {
            private readonly MemoryStream ms = new();

            public byte[] ToArray() => ms.ToArray();

            private void U8(int v) => ms.WriteByte((byte)v);
            private void U16(int v) => ms.Write(BitConverter.GetBytes((ushort)v));
            private void I32(int v) => ms.Write(BitConverter.GetBytes(v));

            private static byte[] BVarChar(string s)
            {
                var b = Encoding.Unicode.GetBytes(s);
                return new[] { (byte)s.Length }.Concat(b).ToArray();
            }

            public void EnvChange(byte type, string newValue, string oldValue)
            {
                var body = new[] { type }.Concat(BVarChar(newValue)).Concat(BVarChar(oldValue)).ToArray();
                U8(0xE3);
                U16(body.Length);
                ms.Write(body);
            }

            public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
            {
                U8(0xE3);
                U16(3 + newValue.Length + oldValue.Length);
                U8(type);
                U8(newValue.Length);
                ms.Write(newValue);
                U8(oldValue.Length);
                ms.Write(oldValue);
            }

            public void LoginAck()
            {
                // The TDS version and server version sent in LOGINACK are fixed and do not depend
                // on what the client sent.
                var body = new byte[] { 1, 0x74, 0x00, 0x00, 0x04 }.Concat(BVarChar("Microsoft SQL Server")).Concat(new byte[] { 16, 0, 0x03, 0xE8 }).ToArray();
                U8(0xAD);
                U16(body.Length);
                ms.Write(body);
            }

            public void Done(byte token, ushort status, ushort command, long rows)
            {
                U8(token);
                U16(status);
                U16(command);
                ms.Write(BitConverter.GetBytes(rows));
            }

            public void ReturnStatus(int value)
            {
                U8(0x79);
                I32(value);
            }

            public void Error(int number, string message, byte severity)
            {
                var body = new MemoryStream();
                body.Write(BitConverter.GetBytes(number));
                // Every error is sent with state 1, server name localhost, no procedure name and
                // line number 1, where SQL Server reports the real state, instance, procedure and
                // line.
                body.WriteByte(1);
                body.WriteByte(severity);
                body.Write(BitConverter.GetBytes((ushort)message.Length));
                body.Write(Encoding.Unicode.GetBytes(message));
                body.Write(BVarChar("localhost"));
                body.Write(BVarChar(""));
                body.Write(BitConverter.GetBytes(1));
                U8(0xAA);
                U16((int)body.Length);
                ms.Write(body.ToArray());
            }

            public void Columns(List<ResultColumn> columns)
            {
                U8(0x81);
                U16(columns.Count);
                foreach (var c in columns)
                {
                    I32(0);
                    // Every column goes out with user type 0 and the same flags, whatever the
                    // column's real nullability or identity.
                    U16(0x0009);
                    switch (c.Type)
                    {
                        case ColumnType.Int: U8(0x26); U8(4); break;
                        case ColumnType.BigInt: U8(0x26); U8(8); break;
                        case ColumnType.Bit: U8(0x68); U8(1); break;
                        // Decimal columns always claim precision 38. Only the scale comes from the
                        // result column.
                        case ColumnType.Decimal: U8(0x6A); U8(17); U8(38); U8(c.Scale); break;
                        case ColumnType.Float: U8(0x6D); U8(8); break;
                        case ColumnType.DateTime: U8(0x6F); U8(8); break;
                        // Every column type not listed above, dates without time included, is
                        // described as nvarchar with the default collation rather than as its SQL
                        // Server type.
                        default: U8(0xE7); U16(c.Plp ? 0xFFFF : 8000); ms.Write(Collation); break;
                    }
                    ms.Write(BVarChar(c.Name));
                }
            }

            public void Row(List<ResultColumn> columns, object[] row)
            {
                U8(0xD1);
                for (int i = 0; i < columns.Count; i++)
                {
                    object v = row[i] == DBNull.Value ? null : row[i];
                    var c = columns[i];
                    switch (c.Type)
                    {
                        case ColumnType.Int:
                        case ColumnType.BigInt:
                        {
                            if (v == null) { U8(0); break; }
                            long l = v is string s ? long.Parse(s, CultureInfo.InvariantCulture) : Convert.ToInt64(v, CultureInfo.InvariantCulture);
                            if (c.Type == ColumnType.Int) { U8(4); I32((int)l); }
                            else { U8(8); ms.Write(BitConverter.GetBytes(l)); }
                            break;
                        }
                        case ColumnType.Bit:
                            if (v == null) { U8(0); break; }
                            U8(1);
                            U8(v is string t ? (t == "1" || t.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0) : Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0 ? 1 : 0);
                            break;
                        case ColumnType.Decimal:
                        {
                            if (v == null) { U8(0); break; }
                            decimal d = Math.Round(Engine.ToDecimal(v), c.Scale);
                            var integer = new BigInteger(Math.Abs(d) * (decimal)Math.Pow(10, c.Scale));
                            var bytes = new byte[16];
                            integer.TryWriteBytes(bytes, out _, isUnsigned: true);
                            U8(17);
                            U8(d >= 0 ? 1 : 0);
                            ms.Write(bytes);
                            break;
                        }
                        case ColumnType.Float:
                            if (v == null) { U8(0); break; }
                            U8(8);
                            ms.Write(BitConverter.GetBytes(v is string f ? double.Parse(f, CultureInfo.InvariantCulture) : Convert.ToDouble(v, CultureInfo.InvariantCulture)));
                            break;
                        case ColumnType.DateTime:
                        {
                            DateTime? date = v == null ? null : Engine.ToDateTime(v);
                            if (date == null) { U8(0); break; }
                            U8(8);
                            I32((date.Value.Date - new DateTime(1900, 1, 1)).Days);
                            ms.Write(BitConverter.GetBytes((uint)Math.Round(date.Value.TimeOfDay.TotalMilliseconds * 0.3)));
                            break;
                        }
                        default:
                        {
                            string s = v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture);
                            byte[] bytes = s == null ? null : Encoding.Unicode.GetBytes(s);
                            if (!c.Plp)
                            {
                                U16(bytes == null ? 0xFFFF : bytes.Length);
                                if (bytes != null) ms.Write(bytes);
                            }
                            else if (bytes == null)
                                ms.Write(BitConverter.GetBytes(ulong.MaxValue));
                            else
                            {
                                ms.Write(BitConverter.GetBytes((ulong)bytes.Length));
                                if (bytes.Length > 0) { I32(bytes.Length); ms.Write(bytes); }
                                I32(0);
                            }
                            break;
                        }
                    }
                }
            }
        }
    }
}
