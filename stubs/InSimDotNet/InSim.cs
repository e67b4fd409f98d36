// Replaces the InSimDotNet library: an InSim client over TCP with only the members Odometer uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using InSimDotNet.Packets;

namespace InSimDotNet;

[Flags]
public enum InSimFlags : ushort { ISF_LOCAL = 4, ISF_MCI = 0x20 }

public class InSimSettings
{
    public string Host { get; set; }
    public int Port { get; set; }
    public string Admin { get; set; }
    public InSimFlags Flags { get; set; }
    public int Interval { get; set; }
}

public class InSim
{
    // Handlers run on the thread that made the InSim, so they may touch its controls.
    readonly SynchronizationContext context = SynchronizationContext.Current;
    readonly Dictionary<Type, Action<object>> handlers = new();
    TcpClient client;
    Stream stream;

    public bool IsConnected { get; private set; }

    public void Bind<T>(Action<InSim, T> handler) => handlers[typeof(T)] = packet => handler(this, (T)packet);

    public void Initialize(InSimSettings settings)
    {
        client = new TcpClient(settings.Host, settings.Port);
        stream = client.GetStream();
        IsConnected = true;
        var isi = new byte[44];
        isi[0] = 11;
        isi[1] = 1;
        BitConverter.GetBytes((ushort)settings.Flags).CopyTo(isi, 6);
        isi[8] = 9;
        BitConverter.GetBytes((ushort)settings.Interval).CopyTo(isi, 10);
        Encoding.ASCII.GetBytes(settings.Admin, 0, Math.Min(settings.Admin.Length, 15), isi, 12);
        Encoding.ASCII.GetBytes("Odometer", 0, 8, isi, 28);
        Write(isi);
        new Thread(Receive) { IsBackground = true }.Start(stream);
    }

    public void Send(params ISendable[] packets)
    {
        foreach (var packet in packets)
        {
            Write(packet.Pack());
        }
    }

    public void Disconnect()
    {
        Send(new IS_TINY { SubT = TinyType.TINY_CLOSE });
        IsConnected = false;
        client.Close();
    }

    void Write(byte[] data)
    {
        lock (handlers)
        {
            stream.Write(data, 0, data.Length);
        }
    }

    void Receive(object state)
    {
        var from = (Stream)state;
        try
        {
            var reader = new BinaryReader(from);
            for (byte[] header; (header = reader.ReadBytes(4)).Length == 4;)
            {
                byte[] data = header.Concat(reader.ReadBytes(header[0] * 4 - 4)).ToArray();
                if (data.Length < header[0] * 4)
                {
                    break;
                }
                object packet = Packet.Decode(data);
                if (packet is IS_TINY { SubT: TinyType.TINY_NONE })
                {
                    Send(new IS_TINY { SubT = TinyType.TINY_NONE });
                }
                else if (packet != null && handlers.TryGetValue(packet.GetType(), out var handler))
                {
                    context.Post(_ => handler(packet), null);
                }
            }
        }
        catch (IOException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
        if (from == stream)
        {
            IsConnected = false;
        }
    }
}
