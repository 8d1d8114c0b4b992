// Stand-in for the GDF game framework (see README.md): a room whose instances are shared between
// game processes over TCP. The server passes every message on to the other clients. The lobby
// server is not rebuilt: hosted games are listed in one registry file on this machine.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Urho;
using GDF.Enums;

namespace GDF
{
	internal enum Message : byte { Welcome, Refused, Creation, Update, Continually, SlaveToMaster, Destroy, Left }

	public class RoomTCP : Room
	{
		public bool Connected { get; private set; }
		public bool IsServer { get; private set; }
		public bool ConnectionRefused { get; private set; }
		public bool AcceptNewClients = true;
		public List<LobbyServer> LobbyServers = new List<LobbyServer>();

		static string registryPath => Path.Combine(Path.GetTempPath(), "gdf-lobby-servers.txt");
		TcpListener listener;
		int hostPort;
		bool registered;
		byte lastNetworkId;
		readonly List<Peer> peers = new List<Peer>();
		readonly ConcurrentQueue<TcpClient> joining = new ConcurrentQueue<TcpClient>();
		readonly ConcurrentQueue<(Peer from, byte[] data)> inbox = new ConcurrentQueue<(Peer, byte[])>();
		readonly List<Func<byte[]>> outbox = new List<Func<byte[]>>();
		readonly HashSet<byte> leftOwners = new HashSet<byte>();

		public RoomTCP(string name) : base(name) { }

		#region connections
		public bool InitNetworking_host(int port)
		{
			try
			{
				listener = TcpListener.Create(port);
				listener.Start();
			}
			catch (SocketException)
			{
				listener = null;
				return false;
			}
			TcpListener accepting = listener;
			new Thread(() =>
			{
				try { while (true) joining.Enqueue(accepting.AcceptTcpClient()); }
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
			}) { IsBackground = true }.Start();
			hostPort = port;
			NetworkId = 0;
			IsServer = Connected = true;
			return true;
		}

		public bool InitNetworking_join(string ip, int port)
		{
			ConnectionRefused = false;
			TcpClient client = new TcpClient();
			try
			{
				if (!client.ConnectAsync(ip, port).Wait(5000)) throw new TimeoutException();
			}
			catch (Exception e)
			{
				ConnectionRefused = e.InnerException is SocketException s && s.SocketErrorCode == SocketError.ConnectionRefused;
				client.Dispose();
				return false;
			}
			Peer server = new Peer(client);
			byte[] answer = server.Read(5000);
			if (answer == null || answer[0] != (byte)Message.Welcome)
			{
				ConnectionRefused = answer != null && answer[0] == (byte)Message.Refused;
				server.Close();
				return false;
			}
			NetworkId = answer[1];
			IsServer = false;
			Connected = true;
			peers.Add(server);
			server.StartReading(inbox);
			return true;
		}

		public void CloseNetworking()
		{
			listener?.Stop();
			listener = null;
			foreach (Peer peer in peers) peer.Close();
			peers.Clear();
			Connected = false;
			if (registered)
			{
				File.WriteAllLines(registryPath, registryLines().Where(l => !l.EndsWith("\t" + hostPort)));
				registered = false;
			}
		}

		internal bool OwnerIsActive(byte owner) => owner == NetworkId || (Connected && !leftOwners.Contains(owner));

		/// <summary>A new client gets its network id and a Creation of every instance, in the order they were made.</summary>
		void accept(TcpClient client)
		{
			Peer peer = new Peer(client);
			if (!AcceptNewClients || !Connected)
			{
				peer.Write(new byte[] { (byte)Message.Refused });
				peer.Close();
				return;
			}
			peer.Id = ++lastNetworkId;
			peer.Write(new byte[] { (byte)Message.Welcome, peer.Id });
			foreach (InstanceMultiplay instance in Instances.OfType<InstanceMultiplay>())
				peer.Write(encode(Message.Creation, instance, instance.SynchronizedFields_creation));
			peers.Add(peer);
			peer.StartReading(inbox);
		}

		void dropped(Peer peer)
		{
			peers.Remove(peer);
			peer.Close();
			if (!IsServer)
			{
				Connected = false;
				return;
			}
			leftOwners.Add(peer.Id);
			byte[] left = { (byte)Message.Left, peer.Id };
			foreach (Peer other in peers) other.Write(left);
		}
		#endregion

		#region messages
		internal override void ReceiveMessages()
		{
			while (joining.TryDequeue(out TcpClient client)) accept(client);
			while (inbox.TryDequeue(out var message))
			{
				if (!peers.Contains(message.from)) continue;
				if (message.data == null)
				{
					dropped(message.from);
					continue;
				}
				if (IsServer)
					foreach (Peer other in peers.Where(p => p != message.from)) other.Write(message.data);
				apply(message.data);
			}
		}

		internal override void SendMessages()
		{
			if (!Connected)
			{
				outbox.Clear();
				return;
			}
			foreach (InstanceMultiplay instance in Instances.OfType<InstanceMultiplay>().Where(i => i.IsMaster).ToArray())
			{
				NetworkSynchronisationMode mode = instance.SynchonisationMode;
				bool due = mode.HasFlag(NetworkSynchronisationMode.Continually)
					|| (mode.HasFlag(NetworkSynchronisationMode.Interval) && instance.FrameCount % Math.Max(1, Game.Settings.Multiplay.MessageInterval) == 0);
				if (due && instance.SynchronizedFields_continually.Count > 0)
					Send(instance, Message.Continually, instance.SynchronizedFields_continually);
			}
			foreach (Func<byte[]> make in outbox)
			{
				byte[] data = make();
				if (data != null)
					foreach (Peer peer in peers) peer.Write(data);
			}
			outbox.Clear();
		}

		/// <summary>A Creation carries the fields as they are at the end of the frame.</summary>
		internal override void Created(InstanceMultiplay instance)
		{
			if (Connected) outbox.Add(() => instance.Destroyed ? null : encode(Message.Creation, instance, instance.SynchronizedFields_creation));
		}

		internal void Send(InstanceMultiplay instance, Message kind, List<string> fields)
		{
			if (!Connected) return;
			byte[] data = encode(kind, instance, fields);
			outbox.Add(() => data);
		}

		internal void SendDestroy(InstanceMultiplay instance)
		{
			if (!Connected) return;
			byte[] data = new byte[5];
			data[0] = (byte)Message.Destroy;
			BitConverter.TryWriteBytes(data.AsSpan(1), instance.Id);
			outbox.Add(() => data);
		}

		InstanceMultiplay find(uint id) => Instances.OfType<InstanceMultiplay>().FirstOrDefault(i => i.Id == id);

		void apply(byte[] data)
		{
			BinaryReader reader = new BinaryReader(new MemoryStream(data));
			Message kind = (Message)reader.ReadByte();
			if (kind == Message.Left)
			{
				leftOwners.Add(reader.ReadByte());
				return;
			}
			uint id = reader.ReadUInt32();
			InstanceMultiplay target = find(id);
			if (kind == Message.Destroy)
			{
				target?.Destroy(false);
				return;
			}
			byte owner = reader.ReadByte();
			Type type = Type.GetType(reader.ReadString());
			InstanceMultiplay buffer = (InstanceMultiplay)Activator.CreateInstance(type, id);
			for (int count = reader.ReadInt32(); count > 0; count--)
				setMember(buffer, reader.ReadString(), readValue(reader));

			if (kind == Message.Creation && target == null)
			{
				target = (InstanceMultiplay)Activator.CreateInstance(type, id);
				target.OwnerNetworkId = owner;
				Add(target, buffer.Position);
				target.NetworkValuesReceived(NetworkMessageType.Creation, buffer);
			}
			else if (kind == Message.Update && target != null)
				target.NetworkValuesReceived(NetworkMessageType.Update, buffer);
			else if (kind == Message.Continually && target != null)
				target.NetworkValuesReceived(NetworkMessageType.Continually, buffer);
			else if (kind == Message.SlaveToMaster && target != null && target.IsMaster)
				target.NetworkValuesReceived(NetworkMessageType.MasterToSlaveUpdate, buffer);
		}

		static byte[] encode(Message kind, InstanceMultiplay instance, List<string> fields)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write((byte)kind);
			writer.Write(instance.Id);
			writer.Write(instance.OwnerNetworkId);
			writer.Write(instance.GetType().AssemblyQualifiedName);
			writer.Write(fields.Count);
			foreach (string name in fields)
			{
				writer.Write(name);
				writeValue(writer, getMember(instance, name));
			}
			return stream.ToArray();
		}

		static object getMember(object target, string name)
		{
			FieldInfo field = target.GetType().GetField(name);
			return field != null ? field.GetValue(target) : target.GetType().GetProperty(name).GetValue(target);
		}

		static void setMember(object target, string name, object value)
		{
			FieldInfo field = target.GetType().GetField(name);
			if (field != null) field.SetValue(target, value);
			else target.GetType().GetProperty(name).SetValue(target, value);
		}

		static void writeValue(BinaryWriter writer, object value)
		{
			switch (value)
			{
				case string text:
					writer.Write((byte)0);
					writer.Write(text.Length > Game.Settings.Multiplay.StringLength ? text.Substring(0, Game.Settings.Multiplay.StringLength) : text);
					break;
				case bool flag: writer.Write((byte)1); writer.Write(flag); break;
				case byte small: writer.Write((byte)2); writer.Write(small); break;
				case int number: writer.Write((byte)3); writer.Write(number); break;
				case float real: writer.Write((byte)4); writer.Write(real); break;
				case Vector3 vector:
					writer.Write((byte)5);
					writer.Write(vector.X);
					writer.Write(vector.Y);
					writer.Write(vector.Z);
					break;
				default: throw new NotSupportedException("synchronised field of type " + value?.GetType());
			}
		}

		static object readValue(BinaryReader reader)
		{
			switch (reader.ReadByte())
			{
				case 0: return reader.ReadString();
				case 1: return reader.ReadBoolean();
				case 2: return reader.ReadByte();
				case 3: return reader.ReadInt32();
				case 4: return reader.ReadSingle();
				default: return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			}
		}
		#endregion

		#region lobby registry
		static IEnumerable<string> registryLines() => File.Exists(registryPath) ? File.ReadAllLines(registryPath) : new string[0];

		public void RegisterToLobbyServer(string key, string name)
		{
			List<string> lines = registryLines().Where(l => !l.EndsWith("\t" + hostPort)).ToList();
			lines.Add(name.Replace('\t', ' ') + "\tlocalhost\t" + hostPort);
			File.WriteAllLines(registryPath, lines);
			registered = true;
		}

		public void RefreshLobbyServers(string key)
		{
			LobbyServers = registryLines().Select(l => l.Split('\t')).Where(p => p.Length == 3)
				.Select(p => new LobbyServer(p[0], int.Parse(p[2]), p[1], 1, LobbyServerStatus.Online, 8)).ToList();
		}
		#endregion

		/// <summary>One TCP connection; each message is its length, then its bytes.</summary>
		sealed class Peer
		{
			readonly TcpClient client;
			readonly NetworkStream stream;
			internal byte Id;

			internal Peer(TcpClient client)
			{
				this.client = client;
				client.NoDelay = true;
				stream = client.GetStream();
			}

			internal byte[] Read(int timeout = Timeout.Infinite)
			{
				try
				{
					stream.ReadTimeout = timeout;
					byte[] length = new byte[4];
					stream.ReadExactly(length);
					byte[] data = new byte[BitConverter.ToInt32(length)];
					stream.ReadExactly(data);
					stream.ReadTimeout = Timeout.Infinite;
					return data;
				}
				catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is EndOfStreamException)
				{
					return null;
				}
			}

			internal void Write(byte[] data)
			{
				byte[] framed = new byte[data.Length + 4];
				BitConverter.TryWriteBytes(framed, data.Length);
				data.CopyTo(framed, 4);
				try { stream.Write(framed); }
				catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
			}

			/// <summary>Reads on its own thread; a null message tells that the connection ended.</summary>
			internal void StartReading(ConcurrentQueue<(Peer, byte[])> inbox)
			{
				new Thread(() =>
				{
					byte[] data;
					while ((data = Read()) != null) inbox.Enqueue((this, data));
					inbox.Enqueue((this, null));
				}) { IsBackground = true }.Start();
			}

			internal void Close() => client.Close();
		}
	}
}
