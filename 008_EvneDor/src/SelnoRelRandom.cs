/*
 * Xorshift generator over four 32-bit ints: Next shifts the state along and mixes the oldest and
 * newest words, while ReSeed and ExportSeedHash move the whole state in or out as 32 hex digits.
 */
using System;
using System.Text;
using Exception = System.Exception;
using Convert = System.Convert;

namespace EvneDor {
	public class SelnoRelRandom {
		private int x = 123456789;
		private int y = 362436069;
		private int z = 521288629;
		private int w = 88675123;
		public class SeedNotAcceptableException : Exception {
			protected string _Message;
			public SeedNotAcceptableException(string message) { _Message = message; }
			public override string Message { get { return _Message; } }
		}
		
		//convenience method to seed with a hex string
		public void ReSeed(string hexhash) {
			if (!(hexhash.Length == 32)) {
				throw new SeedNotAcceptableException("Seed hash must be 32 hex characters exactly");
			}
			int[] tmphash = new int[4];
			for (int i=0;i<tmphash.Length;i++)
				tmphash[i] = Convert.ToInt32(hexhash.Substring(i*8,8),16);
			ReSeed(tmphash);
		}
		
		//seed with four integers
		public void ReSeed(int[] hash) {
			if (!(hash.Length == 4)) {
				throw new SeedNotAcceptableException("Seed hash must be 4 ints exactly");
			}
			// An all-zero state would stay zero forever under Next.
			if (hash[0] == 0 && hash[1] == 0 && hash[2] == 0 && hash[3] == 0) {
				throw new SeedNotAcceptableException("Seed hash must be non zero");
			}
			x = hash[0];
			y = hash[1];
			z = hash[2];
			w = hash[3];
			t = 0;
		}

		private int t = 0;
		public int Next() {
			t = x ^ (x << 11);
			x = y; y = z; z = w;
			// The fields are signed, so >> here is an arithmetic shift that copies the sign bit.
			return w = w ^ (w >> 19) ^ (t ^ (t >> 8));
		}
		
		public byte[] NextAsBytes() {
			byte[] res = new byte[4];
			int tmp = Next();
			// Bytes are written most significant first.
			res[0] = (byte)((tmp>>24)&0xFF);
			res[1] = (byte)((tmp>>16)&0xFF);
			res[2] = (byte)((tmp>>8)&0xFF);
			res[3] = (byte)((tmp>>0)&0xFF);
			return res;
		}
		
		public string ExportSeedHash() {
			StringBuilder builder = new StringBuilder();
			builder.Append(Convert.ToString(x,16).PadLeft(8,'0'));
			builder.Append(Convert.ToString(y,16).PadLeft(8,'0'));
			builder.Append(Convert.ToString(z,16).PadLeft(8,'0'));
			builder.Append(Convert.ToString(w,16).PadLeft(8,'0'));
			return builder.ToString();
		}
	}
}
