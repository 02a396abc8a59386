/*
 * Extends BinaryWriter with integer and string writes that produce the layouts MBinaryReader reads
 * back. Each integer is written from BitConverter's bytes in reverse index order, which the reader
 * undoes, so both sides agree on the same host.
 */
using System;
using System.IO;
using System.Text;

namespace TelnoRia {
  class MBinaryWriter:BinaryWriter {
    public MBinaryWriter() : base() {
    }

    public MBinaryWriter(Stream s) : base(s) {
    }

		public MBinaryWriter(Stream s, Encoding e) : base(s, e) {
		}

		public void WriteUInt16LE(ushort n) {
			byte[] nn=BitConverter.GetBytes(n);
      Write(nn[1]);
      Write(nn[0]);
		}

		public void WriteInt16LE(short n) {
			byte[] nn=BitConverter.GetBytes(n);
      Write(nn[1]);
      Write(nn[0]);
		}

		public void WriteUInt32LE(uint n) {
			byte[] nn=BitConverter.GetBytes(n);
      Write(nn[3]);
      Write(nn[2]);
      Write(nn[1]);
      Write(nn[0]);
		}
    
		public void WriteInt32LE(int n) {
			byte[] nn=BitConverter.GetBytes(n);
      Write(nn[3]);
      Write(nn[2]);
      Write(nn[1]);
      Write(nn[0]);
		}
    
		public void WriteUInt64LE(ulong n) {
			byte[] nn=BitConverter.GetBytes(n);
      Write(nn[7]);
      Write(nn[6]);
      Write(nn[5]);
      Write(nn[4]);
      Write(nn[3]);
      Write(nn[2]);
      Write(nn[1]);
      Write(nn[0]);
		}
    
		public void WriteInt64LE(long n) {
			byte[] nn=BitConverter.GetBytes(n);
      Write(nn[7]);
      Write(nn[6]);
      Write(nn[5]);
      Write(nn[4]);
      Write(nn[3]);
      Write(nn[2]);
      Write(nn[1]);
      Write(nn[0]);
		}
    
    /// <summary>
    /// Null and empty strings both write the single byte 0, so either reads back as null.
    /// </summary>
    public void WriteUTF(string str) {
      if (str==null || str.Length==0) {
        Write((byte)0);
        return;
      }
      byte[] utf=Encoding.UTF8.GetBytes(str);
      long n=utf.Length;
      // Strings up to 65535 bytes use marker 1 and a 16-bit length; a 70000-byte string uses
      // marker 2 and a 32-bit length.
      if (n>65535) { 
        Write((byte)2); 
        WriteUInt32LE((uint)n);
      } else {
        Write((byte)1); 
        WriteUInt16LE((ushort)n);
      }
      Write(utf);
    }

    /// <summary>
    /// The prefix is one byte, so only the first 255 characters are written. Characters outside
    /// ASCII are encoded by Encoding.ASCII as '?'.
    /// </summary>
    public void WriteASCII(string s) {
      if (s==null || s.Length==0) {
        Write((byte)0);
        return;
      }
      byte[] a=Encoding.ASCII.GetBytes(s);
      int n=Math.Min(a.Length, 255);
			Write((byte)n);
      Write(a, 0, n);
    }
  }
}
