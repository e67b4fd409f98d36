// Replaces the InSimDotNet library's packets: only the members Odometer uses, in InSim's byte layout.
using System;
using System.Collections.Generic;
using System.Text;

namespace InSimDotNet.Packets;

public enum TinyType : byte { TINY_NONE = 0, TINY_CLOSE = 2, TINY_SST = 7, TINY_NPL = 14 }

[Flags]
public enum PlayerTypes : byte { PLT_AI = 2, PLT_REMOTE = 4 }

public enum ButtonFunction : byte { BFN_CLEAR = 1 }

[Flags]
public enum ButtonStyles : byte { ISB_CLICK = 8, ISB_DARK = 32, ISB_RIGHT = 128 }

public interface ISendable
{
    byte[] Pack();
}

static class Packet
{
    public static object Decode(byte[] data) => data[1] switch
    {
        3 => new IS_TINY { ReqI = data[2], SubT = (TinyType)data[3] },
        21 => new IS_NPL { PLID = data[3], UCID = data[4], PType = (PlayerTypes)data[5] },
        22 => new IS_PLP { PLID = data[3] },
        23 => new IS_PLL { PLID = data[3] },
        24 => new IS_LAP { PLID = data[3] },
        38 => new IS_MCI(data),
        46 => new IS_BTC(),
        _ => null
    };
}

public class IS_TINY : ISendable
{
    public byte ReqI;
    public TinyType SubT;

    public byte[] Pack() => new byte[] { 1, 3, ReqI, (byte)SubT };
}

public class IS_NPL
{
    public byte PLID;
    public byte UCID;
    public PlayerTypes PType;
}

public class IS_PLP
{
    public byte PLID;
}

public class IS_PLL
{
    public byte PLID;
}

public class IS_LAP
{
    public byte PLID;
}

public class IS_BTC
{
}

public class CompCar
{
    public byte PLID;
    public int X;
    public int Y;
    public int Z;
    public ushort Speed;
}

public class IS_MCI
{
    public byte NumC;
    public List<CompCar> Info = new();

    public IS_MCI(byte[] data)
    {
        NumC = data[3];
        for (int at = 4; at < 4 + NumC * 28; at += 28)
        {
            Info.Add(new CompCar
            {
                PLID = data[at + 4],
                X = BitConverter.ToInt32(data, at + 8),
                Y = BitConverter.ToInt32(data, at + 12),
                Z = BitConverter.ToInt32(data, at + 16),
                Speed = BitConverter.ToUInt16(data, at + 20)
            });
        }
    }
}

public class IS_BTN : ISendable
{
    public byte ReqI;
    public byte UCID;
    public byte ClickID;
    public ButtonStyles BStyle;
    public byte L;
    public byte T;
    public byte W;
    public byte H;
    public string Text;

    public byte[] Pack()
    {
        // The text is sent in the game's Latin-1 code page, zero-terminated and padded to 4 bytes.
        byte[] text = Encoding.GetEncoding(1252).GetBytes(Text);
        int length = Math.Min(text.Length / 4 * 4 + 4, 240);
        var data = new byte[12 + length];
        new byte[] { (byte)(data.Length / 4), 45, ReqI, UCID, ClickID, 0, (byte)BStyle, 0, L, T, W, H }.CopyTo(data, 0);
        Array.Copy(text, 0, data, 12, Math.Min(text.Length, length - 1));
        return data;
    }
}

public class IS_BFN : ISendable
{
    public byte ReqI;
    public ButtonFunction SubT;
    public byte UCID;

    public byte[] Pack() => new byte[] { 2, 42, ReqI, (byte)SubT, UCID, 0, 0, 0 };
}
