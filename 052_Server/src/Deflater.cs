/*
 * Compresses bytes written to a stream into deflate-style blocks on an underlying stream.
 * DeflateOutputStream collects small writes in an 8 KB buffer and passes each batch, or each slice
 * of up to 32 KB from a large write, to DeflateBlockEncoder. The encoder has LzMatchFinder turn
 * the bytes into literal and match tokens held in DeflateBlockData. It then estimates the size of
 * a stored, a fixed-code and a dynamic-code block and writes the cheapest one through BitWriter.
 * LzMatchFinder keeps earlier input in a SlidingWindow and indexes three-byte groups in a
 * HashChain, so matches can reach back into earlier blocks. Bits go out least significant first,
 * and the final block is written only when the stream is disposed.
 */
using System;
using System.IO;

internal sealed class Deflater
{
	/// <summary>
	/// Write-only stream whose compressed output goes straight to the base stream through the
	/// encoder; no header or checksum is added around the blocks.
	/// </summary>
	public sealed class DeflateOutputStream : Stream, IDisposable
	{
		/// <summary>
		/// Writes of at least BufferSize bypass pendingBytes. MaxChunkSize caps each block handed
		/// to the encoder, so the match finder's 64 KB window always has room after it is cut back
		/// to 32 KB.
		/// </summary>
		private const int BufferSize = 8192;
		private const int MaxChunkSize = 32768;

		private Stream baseStream;
		private bool leaveOpen;
		private bool isOpen;
		private DeflateBlockEncoder encoder;
		/// <summary>
		/// Small writes collect here. pendingCount never exceeds BufferSize, because Write flushes
		/// before an overflow and again as soon as the buffer fills.
		/// </summary>
		private byte[] pendingBytes;
		private int pendingCount;

		public Stream BaseStream
		{
			get { return baseStream; }
		}

		public DeflateOutputStream(Stream stream) : this(stream, false)
		{
		}

		/// <summary>
		/// leaveOpen only decides whether Dispose closes stream. The encoder writes to that stream
		/// directly and holds back at most one partial byte.
		/// </summary>
		public DeflateOutputStream(Stream stream, bool leaveOpen)
		{
			baseStream = stream;
			this.leaveOpen = leaveOpen;
			isOpen = true;
			pendingBytes = new byte[BufferSize];
			encoder = new DeflateBlockEncoder(stream);
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanRead
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		/// <summary>
		/// Length, Position and Seek report zero and the setters do nothing, rather than throwing.
		/// </summary>
		public override long Length
		{
			get { return 0L; }
		}

		public override long Position
		{
			get { return 0L; }
			set { }
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return 0L;
		}

		public override void SetLength(long value)
		{
		}

		/// <summary>
		/// Write and Flush call this, so any use after Dispose throws InvalidOperationException.
		/// </summary>
		private void EnsureOpen()
		{
			if (!isOpen)
			{
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Always returns zero, so a caller reading from this stream sees the end of data at once.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			return 0;
		}

		/// <summary>
		/// Keeps output in write order by encoding buffered bytes before any new data. A write of
		/// 70000 bytes first flushes the buffer and then becomes blocks of 32768, 32768 and 4464
		/// bytes. A write of 100 bytes while 8150 are pending flushes those 8150 bytes first and
		/// then buffers the 100.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			EnsureOpen();
			if (pendingCount + count > BufferSize)
			{
				FlushPending();
			}
			if (count >= BufferSize)
			{
				int written = 0;
				// The strict comparison leaves the last slice, from 1 to 32768 bytes, to the call
				// after the loop; 65536 bytes give two slices of 32768.
				for (; count - written > MaxChunkSize; written += MaxChunkSize)
				{
					encoder.WriteCompressedBlock(buffer, offset + written, MaxChunkSize, false);
				}
				encoder.WriteCompressedBlock(buffer, offset + written, count - written, false);
				return;
			}
			Array.Copy(buffer, offset, pendingBytes, pendingCount, count);
			pendingCount += count;
			// A write that exactly fills the buffer is encoded at once rather than waiting for the
			// next write.
			if (pendingCount == BufferSize)
			{
				FlushPending();
			}
		}

		/// <summary>
		/// Every block written here is non-final; only Finish marks the last block.
		/// </summary>
		private void FlushPending()
		{
			if (pendingCount > 0)
			{
				encoder.WriteCompressedBlock(pendingBytes, 0, pendingCount, false);
				pendingCount = 0;
			}
		}

		/// <summary>
		/// After encoding pending data, writes a non-final stored-type header. Its padding and 16
		/// zero bits leave the output on a byte boundary, so every byte produced so far reaches the
		/// base stream before that stream is flushed. Each call adds these header bytes even when
		/// nothing was pending.
		/// </summary>
		public override void Flush()
		{
			EnsureOpen();
			if (pendingCount > 0)
			{
				FlushPending();
			}
			encoder.WriteBlockHeader(true, false);
			BaseStream.Flush();
		}

		/// <summary>
		/// Ends the compressed data. Pending bytes go out as the final block; with nothing pending,
		/// a final fixed-type header carrying only the end-of-block code is written instead. Both
		/// paths pad the last partial byte.
		/// </summary>
		private void Finish()
		{
			if (pendingCount > 0)
			{
				encoder.WriteCompressedBlock(pendingBytes, 0, pendingCount, true);
				return;
			}
			encoder.WriteBlockHeader(false, true);
		}

		/// <summary>
		/// Runs when called through IDisposable, as a using block does. Calling Close, or the
		/// public Dispose inherited from Stream, reaches it through Dispose(bool). Once
		/// isOpen is cleared, a later call only closes the base class again.
		/// </summary>
		void IDisposable.Dispose()
		{
			if (isOpen)
			{
				Finish();
				pendingBytes = null;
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
				((IDisposable)this).Dispose();
				return;
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// Encodes one chunk per call as a complete block. It owns the BitWriter, so the bit position
	/// carries across blocks, and the match finder keeps its history across calls until Reset.
	/// </summary>
	public sealed class DeflateBlockEncoder
	{
		/// <summary>
		/// These are shared by all encoders. A value of -1 means unset, and the property getter
		/// then returns its built-in value, so assigning a property changes the block headers of
		/// every encoder in the process.
		/// </summary>
		private static int headerBitCount = -1;
		private static int storedLengthMask = -1;
		private static int storedLastBlockType = -1;
		private static int fixedBlockType = -1;
		private static int dynamicBlockType = -1;

		private Stream outputStream;
		private BitWriter bitWriter;
		private LzMatchFinder matchFinder;

		public Stream OutputStream
		{
			get { return outputStream; }
		}

		public static int HeaderBitCount
		{
			get { return headerBitCount == -1 ? 4 : headerBitCount; }
			set { headerBitCount = value; }
		}

		public static int StoredLengthMask
		{
			get { return storedLengthMask == -1 ? 29876 : storedLengthMask; }
			set { storedLengthMask = value; }
		}

		public static int StoredLastBlockType
		{
			get { return storedLastBlockType == -1 ? 2 : storedLastBlockType; }
			set { storedLastBlockType = value; }
		}

		public static int FixedBlockType
		{
			get { return fixedBlockType == -1 ? 1 : fixedBlockType; }
			set { fixedBlockType = value; }
		}

		public static int DynamicBlockType
		{
			get { return dynamicBlockType == -1 ? 8 : dynamicBlockType; }
			set { dynamicBlockType = value; }
		}

		public DeflateBlockEncoder(Stream stream)
		{
			outputStream = stream;
			bitWriter = new BitWriter(stream);
			matchFinder = new LzMatchFinder();
		}

		/// <summary>
		/// Walks the token layout built by DeflateBlockData. An entry of 256 or less is one literal
		/// or the end-of-block marker; any larger entry starts a four-entry match whose third entry
		/// is the distance code. Each match also owns two extraBits entries, and their sum goes
		/// into extraBitTotal. A code at or beyond 286 or 30 would overrun the tally arrays.
		/// </summary>
		internal void CountSymbols(DeflateBlockData data, out int[] literalCounts, out int[] distanceCounts, out int extraBitTotal)
		{
			literalCounts = new int[286];
			distanceCounts = new int[30];
			extraBitTotal = 0;
			int index = 0;
			int extraIndex = 0;
			while (index < data.symbols.jd)
			{
				int symbol = data.symbols[index];
				if (symbol <= 256)
				{
					literalCounts[symbol]++;
					index++;
				}
				else
				{
					literalCounts[symbol]++;
					distanceCounts[data.symbols[index + 2]]++;
					index += 4;
					extraBitTotal += data.extraBits[extraIndex] + data.extraBits[extraIndex + 1];
					extraIndex += 2;
				}
			}
		}

		/// <summary>
		/// Writes a block that carries no data. The stored form aligns to a byte and adds 16 zero
		/// bits; the other form writes the fixed-type header and then the end-of-block code from
		/// DeflateTables.dt entry 256. A final header also flushes the partial byte.
		/// </summary>
		public void WriteBlockHeader(bool stored, bool isFinal)
		{
			bitWriter.WriteBit(isFinal);
			if (stored)
			{
				bitWriter.WriteBits(StoredLastBlockType, HeaderBitCount);
				bitWriter.FlushBits();
				bitWriter.WriteBits(0, 16);
			}
			else
			{
				bitWriter.WriteBits(FixedBlockType, HeaderBitCount);
				HuffmanCode endOfBlock = DeflateTables.dt[256];
				bitWriter.WriteReversedBits(endOfBlock.Code, endOfBlock.Length);
			}
			if (isFinal)
			{
				bitWriter.FlushBits();
			}
		}

		/// <summary>
		/// Stores the bytes uncompressed after a header whose 16-bit length field is count XORed
		/// with StoredLengthMask; the cast keeps only the low 16 bits.
		/// </summary>
		public void WriteStoredBlock(byte[] buffer, int offset, int count, bool isFinal)
		{
			bitWriter.WriteBit(isFinal);
			bitWriter.WriteBits(StoredLastBlockType, HeaderBitCount);
			bitWriter.FlushBits();
			int lengthField = count ^ StoredLengthMask;
			bitWriter.WriteBits((ushort)lengthField, 16);
			WriteRaw(buffer, offset, count);
		}

		/// <summary>
		/// Tokenizes the chunk, sizes all three encodings and writes the smallest. The stored cost
		/// counts the data, four bytes of header and length, and the bits spent reaching a byte
		/// boundary.
		/// </summary>
		public void WriteCompressedBlock(byte[] buffer, int offset, int count, bool isFinal)
		{
			DeflateBlockData data = matchFinder.Tokenize(buffer, offset, count);
			data.AddEndOfBlock();
			int[] literalCounts, distanceCounts;
			int extraBitTotal;
			CountSymbols(data, out literalCounts, out distanceCounts, out extraBitTotal);
			int[] literalLengths = DeflateTables.ju(literalCounts);
			int[] distanceLengths = DeflateTables.ju(distanceCounts);
			int storedCost = (4 + count) * 8;
			// FreeBits is the room left in the current partial byte. With 100 bytes and FreeBits
			// 5, the stored cost is 104*8 + 2 = 834 bits. With FreeBits 1 the header cannot fit in
			// the partial byte, so the cost is 832 + 6 = 838.
			if (bitWriter.FreeBits < 3)
			{
				storedCost += 5 + bitWriter.FreeBits;
			}
			else
			{
				storedCost += bitWriter.FreeBits - 3;
			}
			int dynamicDataCost = DeflateTables.eb(literalLengths, literalCounts) + DeflateTables.eb(distanceLengths, distanceCounts) + extraBitTotal;
			int fixedCost = DeflateTables.ec(literalCounts, distanceCounts) + extraBitTotal;
			// The dynamic size without its tree is a lower bound. When fixed or stored already
			// ties or beats it, the tree estimate is skipped; otherwise the tree is priced and the
			// costs are compared again.
			bool avoidDynamic = fixedCost <= dynamicDataCost || storedCost <= dynamicDataCost;
			if (!avoidDynamic)
			{
				int dynamicCost = dynamicDataCost + EstimateTreeBits(literalLengths, distanceLengths);
				avoidDynamic = fixedCost <= dynamicCost || storedCost <= dynamicCost;
			}
			bool storedIsSmaller = storedCost < fixedCost;
			bitWriter.WriteBit(isFinal);
			// Stored is chosen only when dynamic is ruled out and stored is strictly smaller than
			// fixed, so ties go to fixed.
			if (storedIsSmaller && avoidDynamic)
			{
				bitWriter.WriteBits(StoredLastBlockType, HeaderBitCount);
				bitWriter.FlushBits();
				int lengthField = count ^ StoredLengthMask;
				bitWriter.WriteBits(lengthField, 16);
				// The raw bytes bypass BitWriter, so its buffer must be empty before they are
				// written.
				bitWriter.FlushBits();
				WriteRaw(buffer, offset, count);
			}
			else
			{
				HuffmanCode[] literalCodes, distanceCodes;
				// Fixed blocks use the code arrays DeflateTables.dt and du. Dynamic blocks first
				// write the tree from literalLengths and distanceLengths, then get their code
				// arrays from those same lengths through DeflateTables.ed.
				if (avoidDynamic)
				{
					bitWriter.WriteBits(FixedBlockType, HeaderBitCount);
					literalCodes = DeflateTables.dt;
					distanceCodes = DeflateTables.du;
				}
				else
				{
					bitWriter.WriteBits(DynamicBlockType, HeaderBitCount);
					WriteDynamicTree(literalLengths, distanceLengths);
					literalCodes = DeflateTables.ed(literalLengths);
					distanceCodes = DeflateTables.ed(distanceLengths);
				}
				WriteSymbols(data, literalCodes, distanceCodes);
			}
			// A final block pads its last byte. A non-final block leaves up to seven bits in
			// BitWriter for the next block.
			if (isFinal)
			{
				bitWriter.FlushBits();
			}
		}

		/// <summary>
		/// Starts a fresh match history, so later blocks cannot refer back to data written before
		/// the reset; the BitWriter state is kept.
		/// </summary>
		public void Reset()
		{
			matchFinder = new LzMatchFinder();
		}

		/// <summary>
		/// Emits tokens in the order CountSymbols reads them, with each code written bit-reversed.
		/// A match writes its length code, length extra bits, distance code and distance extra
		/// bits, and skips any extra value whose bit count is zero. index moves two entries per
		/// half of a match, while extraIndex moves one.
		/// </summary>
		private void WriteSymbols(DeflateBlockData data, HuffmanCode[] literalCodes, HuffmanCode[] distanceCodes)
		{
			int index = 0;
			int extraIndex = 0;
			while (index < data.symbols.jd)
			{
				int symbol = data.symbols[index];
				if (symbol <= 256)
				{
					HuffmanCode literal = literalCodes[symbol];
					bitWriter.WriteReversedBits(literal.Code, literal.Length);
					index++;
				}
				else
				{
					HuffmanCode code = literalCodes[symbol];
					bitWriter.WriteReversedBits(code.Code, code.Length);
					if (data.extraBits[extraIndex] > 0)
					{
						bitWriter.WriteBits(data.symbols[index + 1], data.extraBits[extraIndex]);
					}
					index += 2;
					extraIndex++;
					code = distanceCodes[data.symbols[index]];
					bitWriter.WriteReversedBits(code.Code, code.Length);
					if (data.extraBits[extraIndex] > 0)
					{
						bitWriter.WriteBits(data.symbols[index + 1], data.extraBits[extraIndex]);
					}
					index += 2;
					extraIndex++;
				}
			}
		}

		/// <summary>
		/// Writes to the stream directly, so callers flush BitWriter first to keep bit output and
		/// byte output in order.
		/// </summary>
		private void WriteRaw(byte[] buffer, int offset, int count)
		{
			OutputStream.Write(buffer, offset, count);
		}

		/// <summary>
		/// Trailing zero lengths are dropped, but at least 257 literal/length entries and one
		/// distance entry remain, because the 5-bit count fields store the counts offset by 257 and
		/// 1.
		/// </summary>
		private void WriteDynamicTree(int[] literalLengths, int[] distanceLengths)
		{
			int[] codeLengthCounts = new int[19];
			int literalCount = 286;
			for (; literalCount > 257 && literalLengths[literalCount - 1] == 0; literalCount--)
			{
			}
			int distanceCount = 30;
			for (; distanceCount > 1 && distanceLengths[distanceCount - 1] == 0; distanceCount--)
			{
			}
			int[] combined = new int[literalCount + distanceCount];
			Array.Copy(literalLengths, 0, combined, 0, literalCount);
			Array.Copy(distanceLengths, 0, combined, literalCount, distanceCount);
			int[] encoded = DeflateTables.ed(combined, 0, combined.Length);
			// In the array from DeflateTables.ed, any value of 16 or more is followed by one entry
			// holding its extra bits. That entry is skipped when counting and written right after
			// its code in the final loop.
			for (int i = 0; i < encoded.Length; i++)
			{
				codeLengthCounts[encoded[i]]++;
				if (encoded[i] >= 16)
				{
					i++;
				}
			}
			// Code-length lengths are sent in DeflateTables.dw order, and trailing zeros in that
			// order are dropped while keeping at least four.
			int[] codeLengthLengths = DeflateTables.ed(codeLengthCounts, 7);
			int[] order = DeflateTables.dw;
			int codeLengthCount = 19;
			for (; codeLengthCount > 4 && codeLengthLengths[order[codeLengthCount - 1]] == 0; codeLengthCount--)
			{
			}
			HuffmanCode[] codeLengthCodes = DeflateTables.ed(codeLengthLengths);
			// Header counts: five bits for literal/length entries less 257, five for distance
			// entries less one, and four for code-length entries less four, followed by three bits
			// for each code-length length.
			bitWriter.WriteBits(literalCount - 257, 5);
			bitWriter.WriteBits(distanceCount - 1, 5);
			bitWriter.WriteBits(codeLengthCount - 4, 4);
			for (int i = 0; i < codeLengthCount; i++)
			{
				bitWriter.WriteBits(codeLengthLengths[order[i]], 3);
			}
			for (int i = 0; i < encoded.Length; i++)
			{
				int symbol = encoded[i];
				HuffmanCode code = codeLengthCodes[symbol];
				bitWriter.WriteReversedBits(code.Code, code.Length);
				if (symbol >= 16)
				{
					i++;
					bitWriter.WriteBits(encoded[i], DeflateTables.ed(symbol));
				}
			}
		}

		/// <summary>
		/// Mirrors WriteDynamicTree without writing anything and returns the tree's size in bits.
		/// The constant 14 covers the three count fields (5 + 5 + 4), and each code-length length
		/// sent costs 3 bits. With 15 of them, the fixed part is 14 + 45 = 59 bits before the coded
		/// lengths and their extra bits.
		/// </summary>
		private int EstimateTreeBits(int[] literalLengths, int[] distanceLengths)
		{
			int[] codeLengthCounts = new int[19];
			int extraBitTotal = 0;
			int literalCount = 286;
			for (; literalCount > 257 && literalLengths[literalCount - 1] == 0; literalCount--)
			{
			}
			int[] literalEncoded = DeflateTables.ed(literalLengths, 0, literalCount);
			for (int i = 0; i < literalEncoded.Length; i++)
			{
				codeLengthCounts[literalEncoded[i]]++;
				if (literalEncoded[i] >= 16)
				{
					extraBitTotal += DeflateTables.ed(literalEncoded[i]);
					i++;
				}
			}
			int distanceCount = 30;
			for (; distanceCount > 1 && distanceLengths[distanceCount - 1] == 0; distanceCount--)
			{
			}
			int[] distanceEncoded = DeflateTables.ed(distanceLengths, 0, distanceCount);
			for (int i = 0; i < distanceEncoded.Length; i++)
			{
				codeLengthCounts[distanceEncoded[i]]++;
				if (distanceEncoded[i] >= 16)
				{
					extraBitTotal += DeflateTables.ed(distanceEncoded[i]);
					i++;
				}
			}
			int[] codeLengthLengths = DeflateTables.ju(codeLengthCounts);
			int treeCost = DeflateTables.eb(codeLengthCounts, codeLengthLengths);
			int[] order = DeflateTables.dw;
			int codeLengthCount = 19;
			for (; codeLengthCount > 4 && codeLengthLengths[order[codeLengthCount - 1]] == 0; codeLengthCount--)
			{
			}
			int codeLengthField = codeLengthCount - 4;
			return 14 + (codeLengthField + 4) * 3 + treeCost + extraBitTotal;
		}
	}

	/// <summary>
	/// Tuning for the match search as LzMatchFinder uses it. NiceLength above zero turns matching
	/// on and ends a search once a match that long is found. MaxChainLength caps the candidates
	/// tried, and GoodLength quarters that cap each time a match at least that long is held.
	/// MaxLazy is the length below which the next position is checked for a longer match.
	/// </summary>
	private sealed class DeflateSettings
	{
		public static readonly DeflateSettings Default = new DeflateSettings
		{
			GoodLength = 8,
			MaxLazy = 32,
			NiceLength = 128,
			MaxChainLength = 256
		};

		public int GoodLength;
		public int MaxLazy;
		public int NiceLength;
		public int MaxChainLength;
	}

	/// <summary>
	/// Keeps recent input so each chunk can match bytes from earlier chunks. The window holds up to
	/// 65536 bytes and is cut back to the last 32768 before it would overflow. hashedUpTo is the
	/// window index below which positions are already in the hash chain.
	/// </summary>
	private sealed class LzMatchFinder
	{
		private const int WindowSize = 32768;
		private const int MaxMatchLength = 258;

		private SlidingWindow window;
		private HashChain hashChain;
		private DeflateSettings settings;
		private int hashedUpTo;

		internal DeflateSettings Settings
		{
			get { return settings; }
		}

		internal LzMatchFinder() : this(DeflateSettings.Default)
		{
		}

		internal LzMatchFinder(DeflateSettings settings)
		{
			this.settings = settings;
			window = new SlidingWindow(65536);
			hashChain = new HashChain(WindowSize);
			hashedUpTo = 0;
		}

		/// <summary>
		/// Expects count to be at most 32768, which the chunking in DeflateOutputStream ensures;
		/// discard is then always positive. For example, with 60000 bytes held and 8192 arriving,
		/// 27232 bytes are discarded and the new chunk starts at index 32768.
		/// </summary>
		public DeflateBlockData Tokenize(byte[] buffer, int offset, int count)
		{
			if (window.Count + count > window.Capacity)
			{
				int discard = window.Count - WindowSize;
				window.DiscardPrefix(discard);
				// Positions shift down along with the window. Discarded positions that were never
				// hashed are skipped in the chain instead, so its counter keeps pace with the
				// bytes passed over.
				if (hashedUpTo >= discard)
				{
					hashedUpTo -= discard;
				}
				else
				{
					hashChain.Skip(discard - hashedUpTo);
					hashedUpTo = 0;
				}
			}
			int start = window.Count;
			window.Append(buffer, offset, count);
			// Positions at the end of the previous chunk that TokenizeWithMatches left unhashed
			// needed the bytes that follow them. Those bytes are now appended, so the positions
			// are inserted before matching starts.
			if (hashedUpTo < start)
			{
				hashChain.InsertRange(window.Buffer, hashedUpTo, start - hashedUpTo);
			}
			DeflateBlockData data;
			if (Settings.NiceLength > 0)
			{
				// The out parameter sets hashedUpTo to the window index where hashing stopped.
				data = TokenizeWithMatches(hashChain, window.Buffer, start, count, out hashedUpTo);
			}
			else
			{
				data = TokenizeLiterals(window.Buffer, start, count);
				hashedUpTo = start;
			}
			return data;
		}

		/// <summary>
		/// Used only when NiceLength is zero or less: every byte becomes a literal and the hash
		/// chain is not touched.
		/// </summary>
		private DeflateBlockData TokenizeLiterals(byte[] buffer, int start, int count)
		{
			DeflateBlockData data = new DeflateBlockData();
			for (int i = 0; i < count; i++)
			{
				data.AddLiteral(buffer[start + i]);
			}
			return data;
		}

		/// <summary>
		/// Greedy parsing with one step of lazy look-ahead. Only positions with at least two bytes
		/// after them are searched, since the hash reads three bytes; the rest of the chunk is
		/// emitted as literals. Every position visited is either inserted into the chain or
		/// skipped, which keeps the chain and window positions in step.
		/// </summary>
		private DeflateBlockData TokenizeWithMatches(HashChain chain, byte[] buffer, int start, int count, out int hashedEnd)
		{
			DeflateBlockData data = new DeflateBlockData();
			Match? pending = null;
			int position = 0;
			while (position < count - 2)
			{
				HashChain.HashChainCursor cursor = chain.FindCandidate(buffer, start + position);
				if (cursor != null)
				{
					Match match;
					if (pending != null)
					{
						match = pending.Value;
						pending = null;
					}
					else
					{
						match = FindLongestMatch(buffer, start, count, position, cursor, 3);
					}
					// A match shorter than three bytes is not used.
					bool useMatch = match.Length2 >= 3;
					// For a match shorter than MaxLazy, the next position is searched with a
					// minimum one byte longer. If that wins, this byte becomes a literal and the
					// stored match is reused on the next pass without a new search. For example, a
					// 4-byte match here and a 6-byte match at the next position give one literal
					// followed by the 6-byte match.
					if (useMatch && position < count - 3 && match.Length2 < settings.MaxLazy)
					{
						HashChain.HashChainCursor nextCursor = chain.FindCandidate(buffer, start + position + 1);
						if (nextCursor != null)
						{
							Match nextMatch = FindLongestMatch(buffer, start, count, position + 1, nextCursor, match.Length2 + 1);
							if (nextMatch.Length2 > match.Length2)
							{
								pending = nextMatch;
								useMatch = false;
							}
						}
					}
					if (useMatch)
					{
						// Match.Distance holds the candidate's offset in the chunk, so position
						// minus it is the backward distance. Only the first position of a match is
						// hashed; Skip moves the counter over the rest, so those positions are
						// never found as candidates later.
						data.AddMatch(position - match.Distance, match.Length2);
						chain.Insert(buffer, start + position);
						position += match.Length2;
						chain.Skip(match.Length2 - 1);
					}
					else
					{
						data.AddLiteral(buffer[start + position]);
						chain.Insert(buffer, start + position);
						position++;
					}
				}
				else
				{
					data.AddLiteral(buffer[start + position]);
					chain.Insert(buffer, start + position);
					position++;
				}
			}
			// hashedEnd marks where the chain stopped; Tokenize hashes on from there once the next
			// chunk supplies the bytes that follow.
			hashedEnd = start + position;
			for (; position < count; position++)
			{
				data.AddLiteral(buffer[start + position]);
			}
			return data;
		}

		/// <summary>
		/// Walks candidates from nearest to farthest. Before a full compare it checks the byte at
		/// checkIndex, the length a candidate must reach to matter, so most misses cost one
		/// comparison; each accepted match sets checkIndex to its length. With MaxChainLength 256
		/// and GoodLength 8, the first candidate that passes the check while an 8-byte match is
		/// held cuts the cap to 64, and a second cuts it to 16.
		/// </summary>
		private Match FindLongestMatch(byte[] buffer, int start, int count, int position, HashChain.HashChainCursor cursor, int minLength)
		{
			int chainLimit = settings.MaxChainLength;
			int bestLength = 0;
			int bestStart = -1;
			int steps = 0;
			int checkIndex = minLength - 1;
			int current = start + position;
			while (cursor.MoveNext())
			{
				int length = 0;
				int candidate = position - cursor.Distance;
				// Stops once the checked byte would lie past the end of the chunk, where no longer
				// match can fit.
				if (position + checkIndex >= count)
				{
					break;
				}
				int candidateIndex = start + candidate;
				if (buffer[candidateIndex + checkIndex] == buffer[current + checkIndex])
				{
					// Compares forward for at most 258 bytes without passing the end of the chunk.
					for (; length < MaxMatchLength && (position + length < count && buffer[candidateIndex + length] == buffer[current + length]); length++)
					{
					}
					if (length >= bestLength)
					{
						bestLength = length;
						checkIndex = length;
						bestStart = candidate;
						if (bestLength >= settings.NiceLength)
						{
							break;
						}
					}
					if (bestLength >= settings.GoodLength)
					{
						chainLimit >>= 2;
					}
				}
				if (++steps >= chainLimit)
				{
					break;
				}
			}
			// When nothing matched, the length is 0 and the start is -1.
			return new Match { Length2 = bestLength, Distance = bestStart };
		}

		internal struct Match
		{
			public int Distance;
			public int Length2;
		}
	}

	/// <summary>
	/// Indexes positions by a one-byte hash of three bytes. heads holds the latest position for
	/// each hash. links is a ring of size entries, indexed by position modulo size, that holds the
	/// gap back to the previous position with the same hash; a gap of zero ends the chain.
	/// Positions are absolute counters advanced by Insert and Skip.
	/// </summary>
	private sealed class HashChain
	{
		/// <summary>
		/// Marks a hash that has no position yet.
		/// </summary>
		private const int EmptySlot = 65535;
		private const int PositionLimit = 16777216;

		private int size;
		private ushort[] links;
		private int[] heads;
		private int position;

		internal HashChain(int size)
		{
			this.size = size;
			links = new ushort[this.size];
			heads = new int[256];
			for (int i = 0; i < 256; i++)
			{
				heads[i] = EmptySlot;
			}
		}

		/// <summary>
		/// Returns null when the hash is unused or its latest position is more than size back;
		/// otherwise returns a cursor starting at that distance. Because it runs before the
		/// searched position is inserted, the distance is at least one.
		/// </summary>
		internal HashChainCursor FindCandidate(byte[] buffer, int index)
		{
			int hash = Hash(buffer, index);
			if (heads[hash] == EmptySlot || position - heads[hash] > size)
			{
				return null;
			}
			return new HashChainCursor(this, position - heads[hash]);
		}

		internal void Insert(byte[] buffer, int index)
		{
			int hash = Hash(buffer, index);
			int slot = position % size;
			// A gap of size or more would alias in the ring, so it is stored as zero, which ends
			// the chain.
			if (heads[hash] == EmptySlot || position - heads[hash] >= size)
			{
				links[slot] = 0;
			}
			else
			{
				links[slot] = (ushort)(position - heads[hash]);
			}
			heads[hash] = position;
			// When the counter reaches PositionLimit, every position moves down by a multiple of
			// size, so slots taken modulo size stay valid; heads older than the shift become zero.
			// With size 32768 the shift is 16744448 and the counter restarts at 32768.
			if (++position >= PositionLimit)
			{
				int shift = position - size;
				shift -= shift % size;
				for (int i = 0; i < heads.Length; i++)
				{
					if (heads[i] >= shift)
					{
						heads[i] -= shift;
					}
					else
					{
						heads[i] = 0;
					}
				}
				position -= shift;
			}
		}

		internal void InsertRange(byte[] buffer, int index, int count)
		{
			for (int i = 0; i < count; i++)
			{
				Insert(buffer, index + i);
			}
		}

		/// <summary>
		/// Advances the counter without recording the positions in heads or links.
		/// </summary>
		internal void Skip(int count)
		{
			position += count;
		}

		/// <summary>
		/// Sums three consecutive bytes and wraps the result to 0-255; for example, 200 + 100 + 10
		/// = 310 hashes to 54. index + 2 must lie within the buffer.
		/// </summary>
		private static int Hash(byte[] buffer, int index)
		{
			return (byte)(buffer[index] + buffer[index + 1] + buffer[index + 2]);
		}

		/// <summary>
		/// Walks one hash chain lazily. The first MoveNext yields the starting distance; each later
		/// call adds the stored gap for the current position, and the walk stops on a zero gap or
		/// once the distance exceeds size. state 0 means not started, 1 walking and 2 finished.
		/// </summary>
		internal sealed class HashChainCursor
		{
			private HashChain chain;
			private int distance;
			private int state;

			internal int Distance
			{
				get { return distance; }
			}

			internal HashChainCursor(HashChain chain, int distance)
			{
				this.chain = chain;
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
				ushort step = chain.links[(chain.position - distance) % chain.size];
				if (step != 0)
				{
					distance += step;
					if (distance <= chain.size)
					{
						return true;
					}
				}
				state = 2;
				return false;
			}
		}
	}

	/// <summary>
	/// Append does no bounds check, so callers must keep Count plus the appended length within
	/// Capacity, as Tokenize does by discarding first. DiscardPrefix moves the kept tail to index
	/// 0, so every window index drops by the discarded length.
	/// </summary>
	private sealed class SlidingWindow
	{
		private int capacity;
		private byte[] buffer;
		private int count;

		public byte[] Buffer
		{
			get { return buffer; }
		}

		public int Capacity
		{
			get { return capacity; }
		}

		public int Count
		{
			get { return count; }
		}

		public SlidingWindow(int capacity)
		{
			this.capacity = capacity;
			buffer = new byte[capacity];
			count = 0;
		}

		public void Append(byte[] source, int offset, int length)
		{
			Array.Copy(source, offset, buffer, count, length);
			count += length;
		}

		public void DiscardPrefix(int length)
		{
			Array.Copy(buffer, length, buffer, 0, Count - length);
			count -= length;
		}
	}

	/// <summary>
	/// Token list for one block. The readers in DeflateBlockEncoder expect a literal as one symbols
	/// entry and a match as four (length code, length extra value, distance code, distance extra
	/// value), with two extraBits entries holding the bit counts. byteCount is the number of input
	/// bytes the tokens cover.
	/// </summary>
	public sealed class DeflateBlockData
	{
		internal int byteCount;
		internal SymbolList symbols = new SymbolList();
		internal SymbolList extraBits = new SymbolList();

		public void AddLiteral(byte value)
		{
			symbols.ep(value);
			byteCount++;
		}

		public void AddMatch(int distance, int length)
		{
			int lengthCode, lengthExtra, lengthExtraBitCount;
			DeflateTables.ee(length, out lengthCode, out lengthExtra, out lengthExtraBitCount);
			int distanceCode, distanceExtra, distanceExtraBitCount;
			DeflateTables.ef(distance, out distanceCode, out distanceExtra, out distanceExtraBitCount);
			symbols.ep((ushort)lengthCode);
			symbols.ep((ushort)lengthExtra);
			extraBits.ep((byte)lengthExtraBitCount);
			symbols.ep((ushort)distanceCode);
			symbols.ep((ushort)distanceExtra);
			extraBits.ep((byte)distanceExtraBitCount);
			byteCount += length;
		}

		/// <summary>
		/// The end-of-block symbol 256 takes one entry and no extraBits entry.
		/// </summary>
		internal void AddEndOfBlock()
		{
			symbols.ep(256);
		}
	}

	/// <summary>
	/// Packs bits least significant first into bitBuffer and writes each completed byte to the
	/// stream at once, so bitCount stays between 0 and 7 between calls.
	/// </summary>
	private sealed class BitWriter
	{
		private uint bitBuffer;
		private int bitCount;
		private Stream stream;

		internal Stream Stream
		{
			get { return stream; }
		}

		/// <summary>
		/// Bits left in the current partial byte, or 0 when aligned; with 3 bits buffered it is 5.
		/// </summary>
		internal int FreeBits
		{
			get { return (32 - bitCount) % 8; }
		}

		internal BitWriter(Stream stream)
		{
			this.stream = stream;
		}

		internal void WriteBit(bool bit)
		{
			WriteBits(bit ? 1 : 0, 1);
		}

		/// <summary>
		/// value must fit in count bits, because higher bits are not masked and would reach later
		/// output. value shifted by the buffered bit count must also fit in 32 bits, which holds
		/// for counts up to 25. The checked cast throws OverflowException for a negative value.
		/// </summary>
		internal void WriteBits(int value, int count)
		{
			uint bits = bitBuffer | checked((uint)value) << bitCount;
			int total = bitCount + count;
			for (; total >= 8; total -= 8)
			{
				Stream.WriteByte((byte)bits);
				bits >>= 8;
			}
			bitBuffer = bits;
			bitCount = total;
		}

		/// <summary>
		/// Prefix codes are sent most significant bit first, so the low count bits are reversed
		/// before the least-significant-first write: value 6 (110) with count 3 goes out as 011.
		/// </summary>
		internal void WriteReversedBits(int value, int count)
		{
			int reversed = 0;
			for (int i = count - 1; i >= 0; i--)
			{
				reversed <<= 1;
				reversed |= value & 1;
				value >>= 1;
			}
			WriteBits(reversed, count);
		}

		/// <summary>
		/// Pads the partial byte with zero bits and writes it, doing nothing when already aligned;
		/// the stream itself is not flushed.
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
