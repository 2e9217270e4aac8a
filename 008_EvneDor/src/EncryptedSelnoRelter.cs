/*
 * Passes request and response bodies through a reversible XOR keystream from SelnoRelRandom,
 * seeded by a string key, and gzips the data when the key starts with "Z". On the way out,
 * PopulateRequestHeaders advances the shared ObfuscKeyGenerator and, if EncryptionEnabled, sends
 * the current key in an "obfusc" header, while GenerateRequestBytes transforms the body with
 * GetEncryptionKey. On the way in, HandleResponses undoes the transform only when the response
 * carries an "OBFUSC" header, then decodes UTF-8 text for the base handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvneDor;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using FuzzyFullInspector;
using Unity.IO.Compression;

namespace EvneDor
{
	public class EncryptedSelnoRelter : BasicSelnoRelter
	{
		public bool EncryptionEnabled = false;
	
		public EncryptedSelnoRelter(List<string> endPointUrls, Options defaultOptions) : base(endPointUrls, defaultOptions, 30)
		{
			SeedObfuscKeyGenerator();
		}

		private void SeedObfuscKeyGenerator()
		{
			// Splits the clock's 64-bit tick count into high and low 32-bit halves and seeds with
			// low, high, their product and their difference, e.g. ticks 0x0000000100000002 gives
			// half1 1 and half2 2, so the seed is {2, 1, 2, 1}.
			long ticks = DateTime.Now.Ticks;
			int half1 = (int)((ticks>>32) & 0xFFFFFFFFL);
			int half2 = (int)((ticks) & 0xFFFFFFFFL);
			ObfuscKeyGenerator.ReSeed(new int[]{half2, half1, half2*half1, half2-half1});
		}
			
		#region Overrides

		public override void HandleResponses(WWW www, FuzzNetRequest[] requests, Options options)
		{
			byte[] vBytes = www.bytes;
			if(www.responseHeaders.ContainsKey("OBFUSC"))
			{
				// Decompress mode makes Encrypt XOR first and inflate afterwards, reversing the
				// outbound order of compress, then XOR.
				vBytes = Encrypt(vBytes, www.responseHeaders["OBFUSC"], CompressionMode.Decompress);
			}
			UTF8Encoding encoding = new UTF8Encoding();
			HandleResponses(encoding.GetString(vBytes), requests, options);
		}
		#endregion
	
		/// <summary>
		/// Field initialisers run before the constructor body, so this generator exists when
		/// SeedObfuscKeyGenerator reseeds it.
		/// </summary>
		private SelnoRelRandom ObfuscKeyGenerator = new SelnoRelRandom();

		protected virtual string GetEncryptionKey()
		{
			// The "Z" prefix makes Encrypt gzip every outgoing body it transforms.
			return "Z"+ObfuscKeyGenerator.ExportSeedHash();
		}

		protected override byte[] GenerateRequestBytes(string requestString)
		{
			byte[] vData = base.GenerateRequestBytes(requestString);
			if(EncryptionEnabled)vData = Encrypt(vData, GetEncryptionKey());
			return vData;
		}

		byte[] Encrypt(byte[] bytes, string key, CompressionMode compressionMode = CompressionMode.Compress)
		{
			bool compress = false;
			if(key.StartsWith("Z")){
				//First char is 'Z', if so, we're using a compressed stream
				key = key.Substring(1); //remove it if required.
				compress = true;
			}
			
			SelnoRelRandom selnoRelRandom = new SelnoRelRandom();
			// The same key always yields the same keystream, so one method can both apply and undo
			// the XOR.
			selnoRelRandom.ReSeed (key);
			
			if(compress && compressionMode==CompressionMode.Compress)
			{
				using(MemoryStream uncompressedDataMS = new MemoryStream()){
					using(var gz = new GZipStream(uncompressedDataMS, compressionMode))
					{
						gz.Write (bytes, 0, bytes.Length);   
					}
					//read compressed data into byte array.
					bytes = uncompressedDataMS.ToArray();
				}
			}
			
			byte[] lRandomNextBytes=null;
			for (int i = 0; i < bytes.Length; i++)
			{
				// Draws a new keystream block every 4 bytes, and byte i uses element i%4 of it,
				// e.g. byte 5 uses element 1 of the second block; empty input skips the loop and
				// comes back unchanged.
				if(i%4==0)
					lRandomNextBytes=selnoRelRandom.NextAsBytes();
				unchecked { bytes[i] ^= lRandomNextBytes[(i%4)]; }
			}
			
			if(compress && compressionMode==CompressionMode.Decompress)
			{
				using(MemoryStream compressedDataMS = new MemoryStream(bytes)){
					using(var gz = new GZipStream(compressedDataMS, compressionMode))
					{
						const int size = 1024;
						// Inflates in 1024-byte chunks and grows the result by copying the old
						// bytes and the new chunk into a larger array each time.
						bytes = new byte[0];
						byte[] buffer = new byte[size];
						int count;
						while ((count = gz.Read (buffer, 0, buffer.Length)) > 0) {
							byte[] tmpBuf = bytes;
							bytes = new byte[tmpBuf.Length+count];
							Array.Copy (tmpBuf, bytes, tmpBuf.Length);
							Array.Copy (buffer, 0, bytes, tmpBuf.Length, count);
						}
					}
				}
			}
			return bytes;
		}

		public override void PopulateRequestHeaders (Dictionary<string, string> headers, Options options)
		{
			base.PopulateRequestHeaders (headers, options);

			// Advances the generator before the key is read, so the header key is taken from the
			// updated state.
			ObfuscKeyGenerator.Next();

			//Tell service which Obfusc key to use for response
			if(EncryptionEnabled)headers["obfusc"] = GetEncryptionKey();
		}
	}
}
