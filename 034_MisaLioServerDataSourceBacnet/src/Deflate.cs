/*
 * Compresses written bytes into a DEFLATE bit stream. BufferedDeflateStream collects small writes
 * into 8192-byte batches, and passes each batch, or each slice of at most 32768 bytes from a large
 * write, to DeflateBlockEncoder. The encoder runs Lz77Encoder, which appends the bytes to a
 * 65536-byte SlidingWindow, indexes three-byte prefixes in a HashChain and records literal and
 * match tokens in a TokenBlock. The encoder then counts symbol frequencies, prices a stored, fixed
 * and dynamic form, and writes the cheapest through a BitWriter that packs bits least significant
 * first. The window and hash chain persist between blocks, so a later match can point back into an
 * earlier block.
 */
using System;
using System.IO;
using System.Collections.Generic;
#pragma warning disable 1591
internal sealed class Deflate
{
	public sealed class BufferedDeflateStream : System.IO.Stream, System.IDisposable
	{
		System.IO.Stream baseStream;
		bool leaveOpen;
		bool isOpen;
		DeflateBlockEncoder encoder;
		/// <summary>
		/// Holds small writes until 8192 bytes collect; pendingCount is the length of the filled
		/// prefix.
		/// </summary>
		byte[] pending;
		int pendingCount;
		public System.IO.Stream BaseStream
		{
			get
			{
				return baseStream;
			}
		}
		public BufferedDeflateStream(System.IO.Stream stream)
			: this(stream, false)
		{
		}
		/// <summary>
		/// The encoder writes straight to stream, so the base stream receives compressed bytes as
		/// each block is produced, not only on Flush.
		/// </summary>
		public BufferedDeflateStream(System.IO.Stream stream, bool leaveOpen)
		{
			baseStream = stream;
			this.leaveOpen = leaveOpen;
			isOpen = true;
			pending = new byte[8192];
			encoder = new DeflateBlockEncoder(stream);
		}
		/// <summary>
		/// The stream is write-only and cannot seek; Read, Seek, Position, Length and SetLength do
		/// no work.
		/// </summary>
		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}
		public override bool CanRead
		{
			get
			{
				return false;
			}
		}
		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}
		public override long Length
		{
			get
			{
				return 0L;
			}
		}
		public override long Position
		{
			get
			{
				return 0L;
			}
			set
			{
			}
		}
		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			return 0L;
		}
		public override void SetLength(long value)
		{
		}
		void EnsureOpen()
		{
			if (!isOpen)
			{
				throw new System.InvalidOperationException();
			}
		}
		public override int Read(byte[] buffer, int offset, int count)
		{
			return 0;
		}
		/// <summary>
		/// Small writes are batched. A write of 8192 bytes or more skips the batch and is split
		/// into slices of at most 32768 bytes, which keeps each Lz77Encoder.Encode input within the
		/// history half of its window. Example: with 5000 bytes pending, a 4000-byte write first
		/// flushes the 5000 (9000 exceeds 8192) and then buffers the 4000. A 70000-byte write
		/// flushes what is pending and then emits slices of 32768, 32768 and 4464.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			EnsureOpen();
			// Flushing first stops the copy below from overrunning pending and keeps earlier bytes
			// ahead of this write in the output.
			if (pendingCount + count > 8192)
			{
				FlushPending();
			}
			if (count >= 8192)
			{
				int done = 0;
				for (; count - done > 32768; done += 32768)
				{
					encoder.WriteBlock(buffer, offset + done, 32768, false);
				}
				encoder.WriteBlock(buffer, offset + done, count - done, false);
				return;
			}
			System.Array.Copy(buffer, offset, pending, pendingCount, count);
			pendingCount += count;
			// A full buffer is emitted at once, so pendingCount stays below 8192 between calls.
			if (pendingCount == 8192)
			{
				FlushPending();
			}
		}
		/// <summary>
		/// Encodes the batch as a non-final block and empties it; does nothing when the batch is
		/// empty.
		/// </summary>
		void FlushPending()
		{
			if (pendingCount > 0)
			{
				encoder.WriteBlock(pending, 0, pendingCount, false);
				pendingCount = 0;
			}
		}
		/// <summary>
		/// Emits pending data and then a non-final sync marker that leaves the output byte aligned,
		/// so a reader can decode everything written so far once the base stream is flushed. Throws
		/// InvalidOperationException after disposal.
		/// </summary>
		public override void Flush()
		{
			EnsureOpen();
			if (pendingCount > 0)
			{
				FlushPending();
			}
			encoder.WriteEndOfBlock(true, false);
			BaseStream.Flush();
		}
		/// <summary>
		/// Ends the DEFLATE stream with a final block. The remaining batch becomes that final
		/// block; if nothing is pending, the final block is empty and holds only the end code.
		/// </summary>
		void Finish()
		{
			if (pendingCount > 0)
			{
				encoder.WriteBlock(pending, 0, pendingCount, true);
				return;
			}
			encoder.WriteEndOfBlock(false, true);
		}
		/// <summary>
		/// The compressed stream is completed only here; Close and the public Dispose inherited from
		/// Stream reach it through Dispose(bool), as a using block does. The isOpen
		/// guard makes a second dispose skip Finish. The base stream is closed unless leaveOpen was
		/// set.
		/// </summary>
		void System.IDisposable.Dispose()
		{
			if (isOpen)
			{
				Finish();
				pending = null;
				encoder = null;
				if (!leaveOpen)
				{
					baseStream.Close();
					baseStream = null;
				}
				isOpen = false;
			}
			base.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && isOpen)
			{
				((System.IDisposable)this).Dispose();
				return;
			}
			base.Dispose(disposing);
		}
	}
	/// <summary>
	/// Turns one chunk of input at a time into a DEFLATE block on the shared BitWriter. The
	/// Lz77Encoder keeps history across calls, so blocks must be written in input order.
	/// </summary>
	public sealed class DeflateBlockEncoder
	{
		System.IO.Stream outputStream;
		BitWriter bits;
		Lz77Encoder matcher;
		public System.IO.Stream OutputStream
		{
			get
			{
				return outputStream;
			}
		}
		/// <summary>
		/// Each of these static settings returns its built-in default while the backing field is
		/// -1. Assigning any other value changes it for every encoder in the process.
		/// </summary>
		public static int BlockTypeBits { get { return blockTypeBits == -1 ? 4 : blockTypeBits; } set { blockTypeBits = value; } }
		public static int StoredLengthMask { get { return storedLengthMask == -1 ? 48116 : storedLengthMask; } set { storedLengthMask = value; } }
		public static int StoredBlockType { get { return storedBlockType == -1 ? 13 : storedBlockType; } set { storedBlockType = value; } }
		public static int FixedBlockType { get { return fixedBlockType == -1 ? 9 : fixedBlockType; } set { fixedBlockType = value; } }
		public static int DynamicBlockType { get { return dynamicBlockType == -1 ? 7 : dynamicBlockType; } set { dynamicBlockType = value; } }
		static int blockTypeBits = -1, storedLengthMask = -1, storedBlockType = -1, fixedBlockType = -1, dynamicBlockType = -1;
		public DeflateBlockEncoder(System.IO.Stream stream)
		{
			outputStream = stream;
			bits = new BitWriter(stream);
			matcher = new Lz77Encoder();
		}
		/// <summary>
		/// Walks the Symbols layout that TokenBlock writes. A value of 256 or less is a single
		/// entry; a larger value starts a four-entry match whose first entry indexes the literal
		/// table and whose third indexes the distance table, with two ExtraBits entries. Both extra
		/// widths are summed into extraBitCount, so the cost estimates include bits that are not
		/// Huffman coded.
		/// </summary>
		internal void CountFrequencies(TokenBlock block, out int[] literalCounts, out int[] distanceCounts, out int extraBitCount)
		{
			literalCounts = new int[286];
			distanceCounts = new int[30];
			extraBitCount = 0;
			int index = 0;
			int extraIndex = 0;
			while (index < block.Symbols.hx)
			{
				ushort symbol = (ushort)block.Symbols[index];
				if (symbol <= 256)
				{
					literalCounts[symbol]++;
					index++;
				}
				else
				{
					literalCounts[symbol]++;
					distanceCounts[(ushort)block.Symbols[index + 2]]++;
					index += 4;
					extraBitCount = extraBitCount + (block.ExtraBits[extraIndex] + block.ExtraBits[extraIndex + 1]);
					extraIndex += 2;
				}
			}
		}
		/// <summary>
		/// Writes a block that carries no data. With sync, the header is byte aligned and followed
		/// by a 16-bit zero field, so all earlier output ends on a byte boundary. Otherwise it
		/// writes the code at index 256 of k.cq, the value AddEndOfBlock appends to every token
		/// block. A final block also flushes the partial byte.
		/// </summary>
		public void WriteEndOfBlock(bool sync, bool isFinal)
		{
			bits.WriteBit(isFinal);
			if (sync)
			{
				bits.WriteBits(StoredBlockType, BlockTypeBits);
				bits.FlushBits();
				bits.WriteBits(0, 16);
			}
			else
			{
				bits.WriteBits(FixedBlockType, BlockTypeBits);
				HuffmanCode endCode = k.cq[256];
				bits.WriteHuffmanCode(endCode.Code, endCode.Length);
			}
			if (isFinal)
			{
				bits.FlushBits();
			}
		}
		/// <summary>
		/// Writes count bytes unencoded after the header and the 16-bit length field. WriteRaw goes
		/// around the BitWriter, so the bytes reach the stream directly.
		/// </summary>
		public void WriteStoredBlock(byte[] data, int offset, int count, bool isFinal)
		{
			bits.WriteBit(isFinal);
			bits.WriteBits(StoredBlockType, BlockTypeBits);
			bits.FlushBits();
			int lengthComplement = count ^ StoredLengthMask;
			bits.WriteBits((ushort)lengthComplement, 16);
			WriteRaw(data, offset, count);
		}
		/// <summary>
		/// Tokenizes the chunk, prices it three ways in bits and writes the cheapest. The stored
		/// form costs the raw bytes plus four bytes of framing and alignment padding; the fixed
		/// form uses the fixed tables; the dynamic form also pays for its own header. The header is
		/// priced only if dynamic already beats both other forms without it.
		/// </summary>
		public void WriteBlock(byte[] data, int offset, int count, bool isFinal)
		{
			TokenBlock tokens = matcher.Encode(data, offset, count);
			// The end-of-block symbol must be added before counting, so that it receives a code in
			// the tables built below.
			tokens.AddEndOfBlock();
			int[] literalCounts, distanceCounts;
			int extraBitCount;
			CountFrequencies(tokens, out literalCounts, out distanceCounts, out extraBitCount);
			int[] literalLengths = k.iu(literalCounts);
			int[] distanceLengths = k.iu(distanceCounts);
			// Example: count 100 gives 832 bits. With 2 unused bits in the current byte, 7 more
			// are added; with 6 unused, 3 more.
			int storedBits = (4 + count) * 8;
			if (bits.UnusedBits < 3)
			{
				storedBits += 5 + bits.UnusedBits;
			}
			else
			{
				storedBits += bits.UnusedBits - 3;
			}
			int dynamicBits = k.cy(literalLengths, literalCounts) + k.cy(distanceLengths, distanceCounts) + extraBitCount;
			int fixedBits = k.cz(literalLengths, distanceLengths) + extraBitCount;
			// skipDynamic is true when fixed costs no more than dynamic, or stored costs no more
			// than dynamic. Example: fixed 900, dynamic 700 and stored 1000 keep dynamic in play;
			// a 150-bit header brings it to 850, which is still cheapest, so a dynamic block is
			// written.
			bool skipDynamic = fixedBits <= dynamicBits || !(storedBits > dynamicBits);
			int dynamicTotal;
			if (!skipDynamic)
			{
				dynamicTotal = dynamicBits + DynamicHeaderBits(literalLengths, distanceLengths);
				skipDynamic = fixedBits <= dynamicTotal || !(storedBits > dynamicTotal);
			}
			bool storedBeatsFixed = storedBits < fixedBits;
			bits.WriteBit(isFinal);
			// Stored wins only when it is strictly cheaper than fixed and dynamic was ruled out; a
			// tie goes to a Huffman form.
			if (storedBeatsFixed && skipDynamic != false)
			{
				bits.WriteBits(StoredBlockType, BlockTypeBits);
				// Alignment must come before the length field, because the raw bytes that follow
				// are written to the stream directly, outside the bit buffer.
				bits.FlushBits();
				int lengthComplement = count ^ StoredLengthMask;
				bits.WriteBits(lengthComplement, 16);
				bits.FlushBits();
				WriteRaw(data, offset, count);
			}
			else
			{
				HuffmanCode[] literalCodes, distanceCodes;
				if (skipDynamic)
				{
					bits.WriteBits(FixedBlockType, BlockTypeBits);
					literalCodes = k.cq;
					distanceCodes = k.cr;
				}
				else
				{
					bits.WriteBits(DynamicBlockType, BlockTypeBits);
					WriteDynamicHeader(literalLengths, distanceLengths);
					literalCodes = k.da(literalLengths);
					distanceCodes = k.da(distanceLengths);
				}
				WriteTokens(tokens, literalCodes, distanceCodes);
			}
			// Only the final block pads its last partial byte; in any other block the bits run
			// straight on into the next block.
			if (isFinal)
			{
				bits.FlushBits();
			}
		}
		/// <summary>
		/// Drops the window and hash chain, so later blocks cannot refer back to earlier input.
		/// </summary>
		public void ResetMatcher()
		{
			matcher = new Lz77Encoder();
		}
		/// <summary>
		/// Emits tokens in the layout CountFrequencies reads, using the tables WriteBlock chose.
		/// Extra values are written raw in their ExtraBits width, and a width of zero writes
		/// nothing. index advances by two for each half of a match while extraIndex advances by
		/// one, which keeps the two lists in step.
		/// </summary>
		void WriteTokens(TokenBlock block, HuffmanCode[] literalCodes, HuffmanCode[] distanceCodes)
		{
			int index = 0;
			int extraIndex = 0;
			while (index < block.Symbols.hx)
			{
				int symbol = (ushort)block.Symbols[index];
				if (symbol <= 256)
				{
					HuffmanCode literal = literalCodes[symbol];
					bits.WriteHuffmanCode(literal.Code, literal.Length);
					index++;
				}
				else
				{
					HuffmanCode code = literalCodes[symbol];
					bits.WriteHuffmanCode(code.Code, code.Length);
					if (block.ExtraBits[extraIndex] > 0)
					{
						bits.WriteBits((ushort)block.Symbols[index + 1], block.ExtraBits[extraIndex]);
					}
					index += 2;
					extraIndex++;
					code = distanceCodes[(ushort)block.Symbols[index]];
					bits.WriteHuffmanCode(code.Code, code.Length);
					if (block.ExtraBits[extraIndex] > 0)
					{
						bits.WriteBits((ushort)block.Symbols[index + 1], block.ExtraBits[extraIndex]);
					}
					index += 2;
					extraIndex++;
				}
			}
		}
		void WriteRaw(byte[] data, int offset, int count)
		{
			OutputStream.Write(data, offset, count);
		}
		/// <summary>
		/// Trims trailing zero code lengths, keeping at least 257 literal lengths and 1 distance
		/// length, and passes the joined lengths to k.da. It then writes the counts, the
		/// code-length lengths in k.ct order, and the resulting sequence. Each entry of 16 or more
		/// is followed by an extra value: the counting loop skips it, and the writing loop emits it
		/// in k.da(symbol) bits.
		/// </summary>
		void WriteDynamicHeader(int[] literalLengths, int[] distanceLengths)
		{
			int[] lengthCounts = new int[19];
			int literalCount = 286;
			// Example: if literal lengths 260 to 285 are zero, literalCount becomes 260 and
			// literalHeader 3.
			for (; literalCount > 257 && literalLengths[literalCount - 1] == 0; literalCount--)
			{
			}
			int distanceCount = 30;
			for (; distanceCount > 1 && distanceLengths[distanceCount - 1] == 0; distanceCount--)
			{
			}
			int[] allLengths = new int[literalCount + distanceCount];
			System.Array.Copy(literalLengths, 0, allLengths, 0, literalCount);
			System.Array.Copy(distanceLengths, 0, allLengths, literalCount, distanceCount);
			int[] encoded = k.da(allLengths, 0, allLengths.Length);
			int i;
			for (i = 0; i < encoded.Length; i++)
			{
				lengthCounts[encoded[i]]++;
				if (encoded[i] >= 16)
				{
					i++;
				}
			}
			int[] codeLengthLengths = k.da(lengthCounts, 7);
			int[] order = k.ct;
			int codeLengthCount = 19;
			// At least four code-length lengths are always sent; trailing zeros in k.ct order are
			// dropped down to that minimum.
			for (; codeLengthCount > 4 && codeLengthLengths[order[codeLengthCount - 1]] == 0; codeLengthCount--)
			{
			}
			int literalHeader = literalCount - 257;
			int distanceHeader = distanceCount - 1;
			int codeLengthHeader = codeLengthCount - 4;
			HuffmanCode[] codeLengthCodes = k.da(codeLengthLengths);
			bits.WriteBits(literalHeader, 5);
			bits.WriteBits(distanceHeader, 5);
			bits.WriteBits(codeLengthHeader, 4);
			for (int j = 0; j < codeLengthCount; j++)
			{
				bits.WriteBits(codeLengthLengths[order[j]], 3);
			}
			for (int m = 0; m < encoded.Length; m++)
			{
				int symbol = encoded[m];
				HuffmanCode code = codeLengthCodes[symbol];
				bits.WriteHuffmanCode(code.Code, code.Length);
				if (symbol >= 16)
				{
					m++;
					bits.WriteBits(encoded[m], k.da(symbol));
				}
			}
		}
		/// <summary>
		/// Estimates the size of the header WriteDynamicHeader writes. It adds 14 bits of counts
		/// (5, 5 and 4), 3 bits for each code-length length sent, the coded length sequence, and
		/// the raw bits that follow repeat entries.
		/// </summary>
		int DynamicHeaderBits(int[] literalLengths, int[] distanceLengths)
		{
			int[] lengthCounts = new int[19];
			int repeatBits = 0;
			int literalCount = 286;
			for (; literalCount > 257 && literalLengths[literalCount - 1] == 0; literalCount--)
			{
			}
			int[] literalEncoded = k.da(literalLengths, 0, literalCount);
			int i;
			for (i = 0; i < literalEncoded.Length; i++)
			{
				lengthCounts[literalEncoded[i]]++;
				if (literalEncoded[i] >= 16)
				{
					repeatBits += k.da(literalEncoded[i]);
					i++;
				}
			}
			int distanceCount = 30;
			for (; distanceCount > 1 && distanceLengths[distanceCount - 1] == 0; distanceCount--)
			{
			}
			int[] distanceEncoded = k.da(distanceLengths, 0, distanceCount);
			int j;
			for (j = 0; j < distanceEncoded.Length; j++)
			{
				lengthCounts[distanceEncoded[j]]++;
				if (distanceEncoded[j] >= 16)
				{
					repeatBits += k.da(distanceEncoded[j]);
					j++;
				}
			}
			int[] codeLengthLengths = k.iu(lengthCounts);
			int codeBits = k.cy(lengthCounts, codeLengthLengths);
			int[] order = k.ct;
			int codeLengthCount = 19;
			for (; codeLengthCount > 4 && codeLengthLengths[order[codeLengthCount - 1]] == 0; codeLengthCount--)
			{
			}
			int codeLengthHeader = codeLengthCount - 4;
			// codeLengthHeader + 4 equals codeLengthCount, so sending 15 code-length lengths costs
			// 45 bits.
			return 14 + (codeLengthHeader + 4) * 3 + codeBits + repeatBits;
		}
	}
	/// <summary>
	/// Holds the tuning for FindLongestMatch and EncodeLazy. Once GoodLength is reached, the
	/// remaining chain budget is quartered. At MaxLazy, the lookahead at the next position is
	/// skipped. NiceLength ends the search, and MaxChain caps how many candidates are examined. A
	/// NiceLength of zero or less makes Encode emit literals only.
	/// </summary>
	sealed class MatchSearchConfig
	{
		public static readonly MatchSearchConfig Default;
		public int GoodLength;
		public int MaxLazy;
		public int NiceLength;
		public int MaxChain;
		static MatchSearchConfig()
		{
			MatchSearchConfig config = new MatchSearchConfig();
			config.GoodLength = 8;
			config.MaxLazy = 32;
			config.NiceLength = 128;
			config.MaxChain = 256;
			Default = config;
		}
	}
	sealed class Lz77Encoder
	{
		SlidingWindow window;
		HashChain hashChain;
		MatchSearchConfig config;
		/// <summary>
		/// Window offset up to which positions have been inserted into the hash chain. The last
		/// bytes of a chunk stay unhashed until the bytes after them arrive.
		/// </summary>
		int hashedUpTo;
		internal MatchSearchConfig Config
		{
			get
			{
				return config;
			}
		}
		internal Lz77Encoder()
			: this(MatchSearchConfig.Default)
		{
		}
		internal Lz77Encoder(MatchSearchConfig config)
		{
			this.config = config;
			// The window is twice the 32768 bytes of history kept after each shift, so a new chunk
			// of up to 32768 bytes always fits once shifted.
			window = new SlidingWindow(65536);
			hashChain = new HashChain(32768);
			hashedUpTo = 0;
		}
		/// <summary>
		/// Example: with 40000 bytes in the window and a 32768-byte chunk, 72768 exceeds 65536, so
		/// 7232 bytes shift out and 32768 remain as history. After the shift, hashedUpTo moves down
		/// with the data. If the unhashed tail itself was shifted out, the chain is advanced past
		/// those bytes instead, so its positions stay in step with the window.
		/// </summary>
		public TokenBlock Encode(byte[] data, int offset, int count)
		{
			int shift;
			if (window.Count + count > window.Capacity)
			{
				shift = window.Count - 32768;
				window.Shift(shift);
				if (hashedUpTo >= shift)
				{
					hashedUpTo -= shift;
				}
				else
				{
					hashChain.Advance(shift - hashedUpTo);
					hashedUpTo = 0;
				}
			}
			int start = window.Count;
			window.Append(data, offset, count);
			// Hashes the leftover tail of the previous chunk, now that this chunk supplies the
			// bytes after it.
			if (hashedUpTo < start)
			{
				hashChain.InsertRange(window.Buffer, hashedUpTo, start - hashedUpTo);
			}
			TokenBlock block;
			if (Config.NiceLength > 0)
			{
				block = EncodeLazy(hashChain, window.Buffer, start, count, out hashedUpTo);
			}
			else
			{
				block = EncodeLiterals(window.Buffer, start, count);
				hashedUpTo = start;
			}
			return block;
		}
		TokenBlock EncodeLiterals(byte[] data, int start, int count)
		{
			TokenBlock block = new TokenBlock();
			for (int i = 0; i < count; i++)
			{
				block.AddLiteral(data[start + i]);
			}
			return block;
		}
		/// <summary>
		/// Greedy matching with one step of lookahead. A match shorter than MaxLazy is held back if
		/// position pos + 1 has a longer one: a literal is emitted, and the longer match, kept in
		/// deferred, is used on the next pass without searching again. The loop stops two bytes
		/// short because the hash reads three bytes. Those trailing bytes become literals, and
		/// hashedEnd marks them as unhashed for the next Encode.
		/// </summary>
		TokenBlock EncodeLazy(HashChain chain, byte[] data, int start, int count, out int hashedEnd)
		{
			TokenBlock block = new TokenBlock();
			object deferred = null;
			int pos = 0;
			while (pos < count - 2)
			{
				HashChain.HashChainCursor cursor = chain.FindMatch(data, start + pos);
				if (cursor != null)
				{
					object candidate;
					if (deferred != null)
					{
						candidate = deferred;
						deferred = null;
					}
					else
					{
						candidate = FindLongestMatch(data, start, count, pos, cursor, 3);
					}
					LzMatch match = (LzMatch)candidate;
					// A length under 3 becomes a literal; this includes 0, when no candidate
					// matched.
					bool emitMatch = match.Length2 >= 3;
					if (emitMatch && pos < count - 3 && match.Length2 < config.MaxLazy)
					{
						HashChain.HashChainCursor nextCursor = chain.FindMatch(data, start + pos + 1);
						if (nextCursor != null)
						{
							LzMatch next = FindLongestMatch(data, start, count, pos + 1, nextCursor, match.Length2 + 1);
							if (next.Length2 > match.Length2)
							{
								deferred = next;
								emitMatch = false;
							}
						}
					}
					if (emitMatch)
					{
						// match.Distance holds the candidate's offset from start, so pos minus it
						// gives the backward distance. That offset can be negative, so a match can
						// reach into earlier chunks.
						block.AddMatch(pos - match.Distance, match.Length2);
						chain.Insert(data, start + pos);
						pos += match.Length2;
						// Positions inside the match are skipped without hashing; advancing the
						// counter keeps chain positions in step with window offsets.
						chain.Advance(match.Length2 - 1);
					}
					else
					{
						block.AddLiteral(data[start + pos]);
						chain.Insert(data, start + pos);
						pos++;
					}
				}
				else
				{
					block.AddLiteral(data[start + pos]);
					chain.Insert(data, start + pos);
					pos++;
				}
			}
			hashedEnd = start + pos;
			for (; pos < count; pos++)
			{
				block.AddLiteral(data[start + pos]);
			}
			return block;
		}
		/// <summary>
		/// Walks candidates newest first and keeps the longest, at most 258 bytes and never past
		/// count. checkIndex makes each candidate first compare the byte that must match to beat
		/// the current best, which rejects most candidates before a full scan. Because of &gt;=, a
		/// tie goes to the older, more distant candidate. The search stops at NiceLength, after
		/// maxChain steps, or when checkIndex would pass the data. maxChain is quartered each time
		/// a candidate passes the check while the best is at least GoodLength.
		/// </summary>
		LzMatch FindLongestMatch(byte[] data, int start, int count, int pos, HashChain.HashChainCursor cursor, int minLength)
		{
			int maxChain = config.MaxChain;
			int bestLength = 0;
			int bestPosition = -1;
			int steps = 0;
			int checkIndex = minLength - 1;
			int current = start + pos;
			while (cursor.MoveNext())
			{
				int length = 0;
				int candidate = pos - cursor.Distance;
				if (pos + checkIndex >= count)
				{
					break;
				}
				int candidateStart = start + candidate;
				if (data[candidateStart + checkIndex] == data[current + checkIndex])
				{
					for (; length < 258 && (pos + length < count && data[candidateStart + length] == data[current + length]); length++)
					{
					}
					if (length >= bestLength)
					{
						bestLength = length;
						checkIndex = length;
						bestPosition = candidate;
						if (bestLength >= config.NiceLength)
						{
							break;
						}
					}
					if (bestLength >= config.GoodLength)
					{
						maxChain >>= 2;
					}
				}
				if (++steps >= maxChain)
				{
					break;
				}
			}
			return new LzMatch()
			{
				Length2 = bestLength,
				Distance = bestPosition
			};
		}
		/// <summary>
		/// Distance holds a candidate's offset relative to the chunk start. When nothing matched,
		/// it is -1 and Length2 is 0.
		/// </summary>
		internal struct LzMatch
		{
			public int Distance;
			public int Length2;
		}
	}
	/// <summary>
	/// Indexes positions by a one-byte hash of their first three bytes. heads holds the newest
	/// position for each hash, or 65535 when there is none. chain, indexed by position modulo size,
	/// holds the distance back to the previous position with the same hash, and 0 ends the list.
	/// position advances for every hashed or skipped byte, so distances equal window distances.
	/// </summary>
	sealed class HashChain
	{
		int size;
		ushort[] chain;
		int[] heads;
		int position;
		internal HashChain(int size)
		{
			this.size = size;
			chain = new ushort[this.size];
			heads = new int[256];
			for (int i = 0; i < 256; i++)
			{
				heads[i] = 65535;
			}
		}
		/// <summary>
		/// Returns null when the hash bucket is empty or its newest entry lies more than size
		/// positions back.
		/// </summary>
		internal HashChainCursor FindMatch(byte[] data, int offset)
		{
			int hash = Hash(data, offset);
			if (heads[hash] == 65535 || position - heads[hash] > size)
			{
				return null;
			}
			return new HashChainCursor(this, position - heads[hash]);
		}
		internal void Insert(byte[] data, int offset)
		{
			int hash = Hash(data, offset);
			// A link size or more positions back is cut with 0, because the chain ring only covers
			// size positions.
			int slot = position % size;
			if (heads[hash] == 65535 || position - heads[hash] >= size)
			{
				chain[slot] = 0;
			}
			else
			{
				chain[slot] = (ushort)(position - heads[hash]);
			}
			heads[hash] = position;
			int rebase, i;
			// Rebases once position reaches 16777216. With size 32768, rebase is 16744448, already
			// a multiple of size: heads at or above it shift down, older heads become 0, and
			// position becomes 32768. Because rebase is a multiple of size, every position % size
			// slot stays the same.
			if (++position >= 16777216)
			{
				rebase = position - size;
				rebase -= rebase % size;
				for (i = 0; i < heads.Length; i++)
				{
					if (heads[i] >= rebase)
					{
						heads[i] -= rebase;
					}
					else
					{
						heads[i] = 0;
					}
				}
				position -= rebase;
			}
		}
		internal void InsertRange(byte[] data, int offset, int count)
		{
			for (int i = 0; i < count; i++)
			{
				Insert(data, offset + i);
			}
		}
		/// <summary>
		/// Moves position forward without recording entries, for bytes that are not hashed.
		/// </summary>
		internal void Advance(int count)
		{
			position += count;
		}
		static int Hash(byte[] data, int offset)
		{
			// The byte sum wraps into 0 to 255, matching the 256 entries of heads; bytes 200, 100
			// and 10 sum to 310 and hash to 54.
			return (byte)(data[offset] + data[offset + 1] + data[offset + 2]);
		}
		/// <summary>
		/// The first MoveNext yields the head distance; each later call adds the chain step stored
		/// for the current candidate. The cursor ends on a zero step or once the distance exceeds
		/// size, and then stays ended.
		/// </summary>
		internal sealed class HashChainCursor
		{
			HashChain owner;
			int distance;
			int state;
			internal int Distance
			{
				get
				{
					return distance;
				}
			}
			internal HashChainCursor(HashChain owner, int distance)
			{
				this.owner = owner;
				this.distance = distance;
			}
			internal bool MoveNext()
			{
				if (state == 0)
				{
					state = 1;
					return true;
				}
				if (state != 1)
				{
					return false;
				}
				ushort step = owner.chain[(owner.position - distance) % owner.size];
				if (step == 0)
				{
					state = 2;
					return false;
				}
				distance += step;
				if (distance <= owner.size)
				{
					return true;
				}
				state = 2;
				return false;
			}
		}
	}
	/// <summary>
	/// Append relies on Encode shifting first, so that the new chunk fits within capacity. Shift
	/// keeps the last Count minus amount bytes and moves them to the front.
	/// </summary>
	sealed class SlidingWindow
	{
		int capacity;
		byte[] buffer;
		int count;
		public byte[] Buffer
		{
			get
			{
				return buffer;
			}
		}
		public int Capacity
		{
			get
			{
				return capacity;
			}
		}
		public int Count
		{
			get
			{
				return count;
			}
		}
		public SlidingWindow(int capacity)
		{
			this.capacity = capacity;
			buffer = new byte[capacity];
			count = 0;
		}
		public void Append(byte[] data, int offset, int length)
		{
			System.Array.Copy(data, offset, buffer, count, length);
			count += length;
		}
		public void Shift(int amount)
		{
			System.Array.Copy(buffer, amount, buffer, 0, Count - amount);
			count -= amount;
		}
	}
	/// <summary>
	/// Symbols holds a literal byte as one entry and 256 as the end marker. Each match takes four
	/// entries: the first two outputs of k.db for the length, then the first two outputs of k.dc
	/// for the distance. ExtraBits holds the third output of each call. TokenCount counts the input
	/// bytes covered, not the entries.
	/// </summary>
	public sealed class TokenBlock
	{
		internal int TokenCount;
		internal n Symbols = new n();
		internal n ExtraBits = new n();
		public TokenBlock()
		{
		}
		public void AddLiteral(byte value)
		{
			Symbols.dm((int)value);
			TokenCount++;
		}
		public void AddMatch(int distance, int length)
		{
			int lengthCode, lengthExtra, lengthExtraBits;
			k.db(length, out lengthCode, out lengthExtra, out lengthExtraBits);
			int distanceCode, distanceExtra, distanceExtraBits;
			k.dc(distance, out distanceCode, out distanceExtra, out distanceExtraBits);
			Symbols.dm((int)(ushort)lengthCode);
			Symbols.dm((int)(ushort)lengthExtra);
			ExtraBits.dm((int)(byte)lengthExtraBits);
			Symbols.dm((int)(ushort)distanceCode);
			Symbols.dm((int)(ushort)distanceExtra);
			ExtraBits.dm((int)(byte)distanceExtraBits);
			TokenCount += length;
		}
		internal void AddEndOfBlock()
		{
			Symbols.dm(256);
		}
	}
	/// <summary>
	/// Packs bits least significant first into a 32-bit buffer and writes each byte as soon as
	/// eight bits are ready, so fewer than eight bits stay buffered between calls.
	/// </summary>
	sealed class BitWriter
	{
		uint bitBuffer;
		int bitCount;
		System.IO.Stream stream;
		internal System.IO.Stream Stream
		{
			get
			{
				return stream;
			}
		}
		internal int UnusedBits
		{
			get
			{
				// Example: 3 buffered bits leave 29 % 8 = 5 free bits in the current byte; with 0
				// buffered, the result is 0.
				return (32 - bitCount) % 8;
			}
		}
		internal BitWriter(System.IO.Stream stream)
		{
			this.stream = stream;
		}
		internal void WriteBit(bool bit)
		{
			WriteBits(bit ? 1 : 0, 1);
		}
		internal void WriteBits(int value, int count)
		{
			// The checked cast throws OverflowException for a negative value.
			uint buffered = bitBuffer | checked((uint)value) << bitCount;
			int total = bitCount + count;
			for (; total >= 8; total -= 8)
			{
				Stream.WriteByte((byte)buffered);
				buffered >>= 8;
			}
			bitBuffer = buffered;
			bitCount = total;
		}
		/// <summary>
		/// Huffman codes are defined most significant bit first, so the code is reversed before
		/// least-significant-first packing; for example, code 110 of length 3 is written as 011.
		/// </summary>
		internal void WriteHuffmanCode(int code, int length)
		{
			int reversed = 0;
			for (int i = length - 1; i >= 0; i--)
			{
				reversed <<= 1;
				reversed |= code & 1;
				code >>= 1;
			}
			WriteBits(reversed, length);
		}
		/// <summary>
		/// Pads the partial byte with zero bits and writes it, so the next write starts on a byte
		/// boundary.
		/// </summary>
		internal void FlushBits()
		{
			if (bitCount > 0)
			{
				Stream.WriteByte((byte)bitBuffer);
				bitBuffer = 0u;
				bitCount = 0;
			}
		}
	}
}
/// <summary>
/// Code is the value before bit reversal and Length its width in bits, in the form WriteHuffmanCode
/// takes them.
/// </summary>
internal struct HuffmanCode
{
	public int Code;
	public int Length;
}
#pragma warning restore 1591
