/*
 * Extends BinaryReader with fixed-size integer reads and length-prefixed string reads that match
 * MBinaryWriter. Each integer read puts the first byte from the stream at the highest array index
 * before BitConverter converts the array. So when BitConverter is little-endian, the first stream
 * byte is the most significant one.
 */
using System;
using System.IO;
using System.Text;

namespace TelnoRia {
  public class MBinaryReader:BinaryReader {
    public MBinaryReader(Stream s):base(s) {
    }

    public MBinaryReader(Stream s, System.Text.Encoding e):base(s, e) {
    }

    public ushort ReadUInt16LE() {
      byte[] n={0, 0};
      n[1]=ReadByte();
      n[0]=ReadByte();
      return BitConverter.ToUInt16(n, 0); 
    }

    public short ReadInt16LE() {
      byte[] n={0, 0};
      n[1]=ReadByte();
      n[0]=ReadByte();
      return BitConverter.ToInt16(n, 0); 
    }

    public uint ReadUInt32LE() {
      byte[] n={0, 0, 0, 0};
      n[3]=ReadByte();
      n[2]=ReadByte();
      n[1]=ReadByte();
      n[0]=ReadByte();
      return BitConverter.ToUInt32(n, 0); 
    }

    public int ReadInt32LE() {
      byte[] n={0, 0, 0, 0};
      n[3]=ReadByte();
      n[2]=ReadByte();
      n[1]=ReadByte();
      n[0]=ReadByte();
      return BitConverter.ToInt32(n, 0); 
    } 

    public ulong ReadUInt64LE() {
      byte[] n={0, 0, 0, 0, 0, 0, 0, 0};
      n[7]=ReadByte();
      n[6]=ReadByte();
      n[5]=ReadByte();
      n[4]=ReadByte();
      n[3]=ReadByte();
      n[2]=ReadByte();
      n[1]=ReadByte();
      n[0]=ReadByte();
      return BitConverter.ToUInt64(n, 0); 
    }

    public long ReadInt64LE() {
      byte[] n={0, 0, 0, 0, 0, 0, 0, 0};
      n[7]=ReadByte();
      n[6]=ReadByte();
      n[5]=ReadByte();
      n[4]=ReadByte();
      n[3]=ReadByte();
      n[2]=ReadByte();
      n[1]=ReadByte();
      n[0]=ReadByte();
      return BitConverter.ToInt64(n, 0); 
    }

		/// <summary>
		/// The first byte selects the length form: 0 means null, 1 means a 16-bit length, and any
		/// other value a 32-bit length. That many UTF-8 bytes follow.
		/// </summary>
		public string ReadUTF() {
			int n=ReadByte();
			if (n==0) return null;
			uint nn;
			if (n==1) nn=ReadUInt16LE();
			else nn=ReadUInt32LE();
			byte[]an=ReadBytes((int)nn);
			return Encoding.UTF8.GetString(an);
		}

		/// <summary>
		/// One length byte, where 0 gives null, then up to 255 bytes decoded as ASCII.
		/// </summary>
		public string ReadASCII() {
			int n=ReadByte();
			if (n==0) return null;
			byte[] an=ReadBytes((int)n);
			return Encoding.ASCII.GetString(an);
		} 

		/// <summary>
		/// Always a 16-bit length with no null marker, so a length of 0 gives an empty string
		/// rather than null.
		/// </summary>
		public string ReadJavaUTF() {
			int n=ReadUInt16LE();
			byte[] an=ReadBytes((int)n);
			return Encoding.UTF8.GetString(an);
		}
  }
}
