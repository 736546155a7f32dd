/*
 * Compresses the bytes written to a stream into Huffman-coded blocks, writing bits
 * least-significant first. DeflateOutputStream gathers small writes into an 8192-byte buffer and
 * passes chunks of at most 32768 bytes to BlockWriter. BlockWriter has LzMatchFinder turn each
 * chunk into literal and match tokens in a Block. It then estimates three encodings by bit cost
 * and writes the chosen one through BitWriter. LzMatchFinder keeps earlier input in a
 * SlidingWindow and finds repeats through a HashChain; both live across blocks, so a later chunk
 * can point back into earlier data. Closing the stream writes a final block and byte-aligns the
 * output.
 */
using System;
using System.IO;

/// <summary>
/// Has no members of its own; it only contains the nested encoder types.
/// </summary>
internal sealed class DeflateEncoder
{
    /// <summary>
    /// A write-only wrapper: Read, Seek, Length and Position do nothing or return 0. The output is
    /// complete only after Close or Dispose writes the final block.
    /// </summary>
    public sealed class DeflateOutputStream : Stream, IDisposable
    {
        /// <summary>
        /// Writes smaller than this are gathered in buffer; writes this large or larger bypass it.
        /// </summary>
        private const int BufferSize = 8192;
        /// <summary>
        /// Upper limit on each chunk given to WriteBlock. It keeps LzMatchFinder's 65536-byte
        /// window from overflowing, because after a slide the window already holds 32768 bytes.
        /// </summary>
        private const int MaxBlockSize = 32768;

        private Stream baseStream;
        /// <summary>
        /// When true, disposing leaves baseStream open and the caller keeps ownership of it.
        /// </summary>
        private bool leaveOpen;
        /// <summary>
        /// Cleared once by Dispose; after that EnsureOpen makes Write and Flush throw.
        /// </summary>
        private bool isOpen;
        private BlockWriter writer;
        private byte[] buffer;
        /// <summary>
        /// Number of bytes held in buffer. Between calls it stays below BufferSize, because a full
        /// buffer is written at once.
        /// </summary>
        private int bufferedCount;

        public Stream BaseStream
        {
            get
            {
                return baseStream;
            }
        }

        public DeflateOutputStream(Stream stream)
            : this(stream, false)
        {
        }

        public DeflateOutputStream(Stream stream, bool leaveOpen)
        {
            baseStream = stream;
            this.leaveOpen = leaveOpen;
            isOpen = true;
            buffer = new byte[BufferSize];
            // BlockWriter writes to the same stream object, so raw and bit-coded output go to one
            // place in order.
            writer = new BlockWriter(stream);
        }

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

        /// <summary>
        /// Nothing is tracked here: Length and Position report 0 and setting Position is ignored.
        /// </summary>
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

        public override long Seek(long offset, SeekOrigin origin)
        {
            return 0L;
        }

        public override void SetLength(long value)
        {
        }

        private void EnsureOpen()
        {
            if (!isOpen)
            {
                throw new InvalidOperationException("Stream is closed.");
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return 0;
        }

        /// <summary>
        /// The buffer parameter hides the field of the same name, so the field has to be reached as
        /// this.buffer.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            EnsureOpen();
            // Staged bytes go out first when the new data would not fit, so blocks keep the order
            // of the input.
            if (bufferedCount + count > BufferSize)
            {
                FlushBuffer();
            }
            // Large writes skip the buffer and are split. Example: count 70000 gives blocks of
            // 32768, 32768 and 4464. Count 65536 gives two blocks of 32768, because the loop runs
            // only while more than MaxBlockSize remains.
            if (count >= BufferSize)
            {
                int written = 0;
                for (; count - written > MaxBlockSize; written += MaxBlockSize)
                {
                    writer.WriteBlock(buffer, offset + written, MaxBlockSize, false);
                }
                writer.WriteBlock(buffer, offset + written, count - written, false);
                return;
            }
            Array.Copy(buffer, offset, this.buffer, bufferedCount, count);
            bufferedCount += count;
            if (bufferedCount == BufferSize)
            {
                FlushBuffer();
            }
        }

        /// <summary>
        /// Writes the staged bytes as one non-final block; does nothing when none are staged.
        /// </summary>
        private void FlushBuffer()
        {
            if (bufferedCount > 0)
            {
                writer.WriteBlock(buffer, 0, bufferedCount, false);
                bufferedCount = 0;
            }
        }

        /// <summary>
        /// Writes out the staged bytes, then an extra non-final header through WriteBlockHeader's
        /// stored path, then flushes the base stream. That header is the final bit, the
        /// FixedBlockType value, byte alignment and 16 zero bits.
        /// </summary>
        public override void Flush()
        {
            EnsureOpen();
            if (bufferedCount > 0)
            {
                FlushBuffer();
            }
            writer.WriteBlockHeader(true, false);
            BaseStream.Flush();
        }

        /// <summary>
        /// Staged bytes become the final block. If nothing is staged, for example right after
        /// Flush, an empty final header is written instead. Either way the output ends with a block
        /// flagged final.
        /// </summary>
        private void FinishStream()
        {
            if (bufferedCount > 0)
            {
                writer.WriteBlock(buffer, 0, bufferedCount, true);
                return;
            }
            writer.WriteBlockHeader(false, true);
        }

        /// <summary>
        /// This class implements IDisposable again, so both Close and a using statement end up in
        /// the explicit Dispose below.
        /// </summary>
        public override void Close()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// The finishing work runs only while isOpen is true, so a second Close just calls
        /// base.Close. base.Close goes to Stream's protected Dispose(bool), not back into this
        /// method, so it does not recurse.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (isOpen)
            {
                FinishStream();
                buffer = null;
                writer = null;
                if (!leaveOpen)
                {
                    baseStream.Close();
                    baseStream = null;
                }
                isOpen = false;
            }
            base.Close();
        }
    }

    /// <summary>
    /// Writes one chunk at a time: it tokenizes the chunk, counts the symbols and compares the
    /// costs of stored, fixed-table and own-table output before writing. The match finder lives as
    /// long as the writer, so tokens can refer to earlier chunks until ResetMatcher replaces it.
    /// </summary>
    public sealed class BlockWriter
    {
        /// <summary>
        /// Static overrides shared by every BlockWriter instance. -1 means unset, and each getter
        /// then returns its built-in default; setting -1 restores that default.
        /// </summary>
        private static int blockTypeBits = -1;
        private static int storedLengthMask = -1;
        private static int fixedBlockType = -1;
        private static int dynamicBlockType = -1;
        private static int storedBlockType = -1;

        private Stream baseStream;
        private BitWriter bits;
        private LzMatchFinder matchFinder;

        public Stream BaseStream
        {
            get
            {
                return baseStream;
            }
        }

        public static int BlockTypeBits
        {
            get
            {
                if (blockTypeBits == -1)
                {
                    return 3;
                }
                return blockTypeBits;
            }
            set
            {
                blockTypeBits = value;
            }
        }

        public static int StoredLengthMask
        {
            get
            {
                if (storedLengthMask == -1)
                {
                    return 53639;
                }
                return storedLengthMask;
            }
            set
            {
                storedLengthMask = value;
            }
        }

        public static int FixedBlockType
        {
            get
            {
                if (fixedBlockType == -1)
                {
                    return 4;
                }
                return fixedBlockType;
            }
            set
            {
                fixedBlockType = value;
            }
        }

        public static int DynamicBlockType
        {
            get
            {
                if (dynamicBlockType == -1)
                {
                    return 5;
                }
                return dynamicBlockType;
            }
            set
            {
                dynamicBlockType = value;
            }
        }

        public static int StoredBlockType
        {
            get
            {
                if (storedBlockType == -1)
                {
                    return 2;
                }
                return storedBlockType;
            }
            set
            {
                storedBlockType = value;
            }
        }

        public BlockWriter(Stream stream)
        {
            baseStream = stream;
            bits = new BitWriter(stream);
            matchFinder = new LzMatchFinder();
        }

        /// <summary>
        /// Reads the token layout. An entry of 256 or less is one literal or the end marker; a
        /// larger one starts four entries, with its distance code at +2, and uses two extraBits
        /// entries. Example: tokens 65, 257, 0, 3, 1, 256 count literal 65, code 257, distance code
        /// 3 and end 256, plus that match's two extra bit counts.
        /// </summary>
        internal void CountSymbols(Block block, out int[] literalCounts, out int[] distanceCounts, out int extraBitCount)
        {
            literalCounts = new int[286];
            distanceCounts = new int[30];
            extraBitCount = 0;
            int tokenIndex = 0;
            int extraIndex = 0;
            while (tokenIndex < block.tokens.vn)
            {
                ushort symbol = (ushort)block.tokens[tokenIndex];
                if (symbol <= 256)
                {
                    literalCounts[symbol]++;
                    tokenIndex++;
                }
                else
                {
                    literalCounts[symbol]++;
                    distanceCounts[(ushort)block.tokens[tokenIndex + 2]]++;
                    tokenIndex += 4;
                    extraBitCount = extraBitCount + (block.extraBits[extraIndex] + block.extraBits[extraIndex + 1]);
                    extraIndex += 2;
                }
            }
        }

        /// <summary>
        /// Writes a header with no data. With stored set it writes the final bit, the
        /// FixedBlockType value, byte alignment and a zero 16-bit field. Otherwise it writes the
        /// final bit, the DynamicBlockType value and the FixedLiteralCodes[256] code, which is the
        /// same entry that WriteTokens uses for token 256.
        /// </summary>
        public void WriteBlockHeader(bool stored, bool final)
        {
            bits.WriteBit(final);
            if (stored)
            {
                bits.WriteBits(FixedBlockType, BlockTypeBits);
                bits.AlignToByte();
                bits.WriteBits(0, 16);
            }
            else
            {
                bits.WriteBits(DynamicBlockType, BlockTypeBits);
                HuffmanCode endCode = HuffmanTables.FixedLiteralCodes[256];
                bits.WriteReversedBits(endCode.Code, endCode.BitLength);
            }
            if (final)
            {
                bits.AlignToByte();
            }
        }

        /// <summary>
        /// The 16-bit field is count XORed with StoredLengthMask, cut to 16 bits by the cast.
        /// WriteRaw writes past BitWriter straight to the stream. Order holds only because
        /// alignment plus the 16 bits leave no bits pending.
        /// </summary>
        public void WriteStored(byte[] data, int offset, int count, bool final)
        {
            bits.WriteBit(final);
            bits.WriteBits(FixedBlockType, BlockTypeBits);
            bits.AlignToByte();
            int length = count ^ StoredLengthMask;
            bits.WriteBits((ushort)length, 16);
            WriteRaw(data, offset, count);
        }

        public void WriteBlock(byte[] data, int offset, int count, bool final)
        {
            Block block = matchFinder.Tokenize(data, offset, count);
            // Adds token 256, so the block ends with the code that WriteTokens looks up at index
            // 256.
            block.AddEndOfBlock();
            int[] literalCounts, distanceCounts;
            int extraBitCount;
            CountSymbols(block, out literalCounts, out distanceCounts, out extraBitCount);
            int[] literalLengths = HuffmanTables.BuildLengths(literalCounts);
            int[] distanceLengths = HuffmanTables.BuildLengths(distanceCounts);
            // Stored cost in bits: 4 bytes of overhead plus the data, adjusted for the bits left
            // before the next byte boundary. Example: count 100 gives 832. PaddingBits 1 adds 6
            // for 838; PaddingBits 5 adds 2 for 834.
            int storedCost = (4 + count) * 8;
            if (bits.PaddingBits < 3)
            {
                storedCost += 5 + bits.PaddingBits;
            }
            else
            {
                storedCost += bits.PaddingBits - 3;
            }
            // Token bits alone under the block's own code lengths. The tree description is added
            // only if this figure already beats both other forms.
            int dynamicCost = HuffmanTables.ComputeCost(literalLengths, literalCounts) + HuffmanTables.ComputeCost(distanceLengths, distanceCounts) + extraBitCount;
            int fixedCost = HuffmanTables.ComputeCostPair(literalLengths, distanceLengths) + extraBitCount;
            // skipDynamic is true when the own-table form loses or ties. Only a close call pays
            // for ComputeTreeCost; a tie goes to one of the other forms.
            bool skipDynamic = fixedCost <= dynamicCost || storedCost <= dynamicCost;
            if (!skipDynamic)
            {
                int dynamicTotal = dynamicCost + ComputeTreeCost(literalLengths, distanceLengths);
                skipDynamic = fixedCost <= dynamicTotal || storedCost <= dynamicTotal;
            }
            // Stored output wins only when it is strictly cheaper than the fixed tables; a tie
            // uses the fixed tables.
            bool storedCheaper = storedCost < fixedCost;
            bits.WriteBit(final);
            // Raw bytes bypass BitWriter. The alignment plus the 16-bit field leave nothing
            // pending, so the bytes land right after the header.
            if (storedCheaper && skipDynamic)
            {
                bits.WriteBits(FixedBlockType, BlockTypeBits);
                bits.AlignToByte();
                int length = count ^ StoredLengthMask;
                bits.WriteBits(length, 16);
                bits.AlignToByte();
                WriteRaw(data, offset, count);
            }
            else
            {
                HuffmanCode[] literalCodes, distanceCodes;
                // Fixed tables: writes the DynamicBlockType value and sends no tree.
                if (skipDynamic)
                {
                    bits.WriteBits(DynamicBlockType, BlockTypeBits);
                    literalCodes = HuffmanTables.FixedLiteralCodes;
                    distanceCodes = HuffmanTables.FixedDistanceCodes;
                }
                else
                {
                    // Own tables: writes the StoredBlockType value followed by the trees, which
                    // describe the lengths that BuildCodes turns into codes.
                    bits.WriteBits(StoredBlockType, BlockTypeBits);
                    WriteTrees(literalLengths, distanceLengths);
                    literalCodes = HuffmanTables.BuildCodes(literalLengths);
                    distanceCodes = HuffmanTables.BuildCodes(distanceLengths);
                }
                WriteTokens(block, literalCodes, distanceCodes);
            }
            // After the final block, the partial byte is written out so no bits stay in BitWriter.
            if (final)
            {
                bits.AlignToByte();
            }
        }

        /// <summary>
        /// Discards the window and hash chain, so later blocks can no longer refer to data written
        /// before this call.
        /// </summary>
        public void ResetMatcher()
        {
            matchFinder = new LzMatchFinder();
        }

        /// <summary>
        /// Writes each token with the given tables, using the layout that CountSymbols reads. An
        /// extra value is written only when its bit count is above zero. extraIndex advances once
        /// per code, so it stays paired with extraBits.
        /// </summary>
        private void WriteTokens(Block block, HuffmanCode[] literalCodes, HuffmanCode[] distanceCodes)
        {
            int tokenIndex = 0;
            int extraIndex = 0;
            while (tokenIndex < block.tokens.vn)
            {
                int symbol = (ushort)block.tokens[tokenIndex];
                if (symbol <= 256)
                {
                    HuffmanCode literal = literalCodes[symbol];
                    bits.WriteReversedBits(literal.Code, literal.BitLength);
                    tokenIndex++;
                }
                else
                {
                    HuffmanCode code = literalCodes[symbol];
                    bits.WriteReversedBits(code.Code, code.BitLength);
                    if (block.extraBits[extraIndex] > 0)
                    {
                        bits.WriteBits((ushort)block.tokens[tokenIndex + 1], block.extraBits[extraIndex]);
                    }
                    tokenIndex += 2;
                    extraIndex++;
                    code = distanceCodes[(ushort)block.tokens[tokenIndex]];
                    bits.WriteReversedBits(code.Code, code.BitLength);
                    if (block.extraBits[extraIndex] > 0)
                    {
                        bits.WriteBits((ushort)block.tokens[tokenIndex + 1], block.extraBits[extraIndex]);
                    }
                    tokenIndex += 2;
                    extraIndex++;
                }
            }
        }

        private void WriteRaw(byte[] data, int offset, int count)
        {
            BaseStream.Write(data, offset, count);
        }

        /// <summary>
        /// Describes the block's own code lengths: trimmed counts, the lengths of the code-length
        /// symbols in CodeLengthOrder, then the run-coded literal and distance lengths.
        /// </summary>
        private void WriteTrees(int[] literalLengths, int[] distanceLengths)
        {
            int[] codeLengthCounts = new int[19];
            int literalCount = 286;
            // Trims trailing zero lengths but keeps at least 257 literal entries and 1 distance
            // entry. Example: if 260 is the highest literal used, literalCount is 261.
            for (; literalCount > 257 && literalLengths[literalCount - 1] == 0; literalCount--)
            {
            }
            int distanceCount = 30;
            for (; distanceCount > 1 && distanceLengths[distanceCount - 1] == 0; distanceCount--)
            {
            }
            // Literal and distance lengths are coded as one sequence, so a run may cross from one
            // into the other.
            int[] combined = new int[literalCount + distanceCount];
            Array.Copy(literalLengths, 0, combined, 0, literalCount);
            Array.Copy(distanceLengths, 0, combined, literalCount, distanceCount);
            // The result holds symbols 0 to 18. A symbol of 16 or more is followed by one entry
            // that is written as extra bits and is not counted, which is why the loop steps over
            // it.
            int[] encoded = HuffmanTables.BuildCodes(combined, 0, combined.Length);
            for (int i = 0; i < encoded.Length; i++)
            {
                codeLengthCounts[encoded[i]]++;
                if (encoded[i] >= 16)
                {
                    i++;
                }
            }
            int[] codeLengthLengths = HuffmanTables.BuildCodes(codeLengthCounts, 7);
            int[] order = HuffmanTables.CodeLengthOrder;
            int codeLengthCount = 19;
            // Trims trailing zero lengths in CodeLengthOrder order, keeping at least 4.
            for (; codeLengthCount > 4 && codeLengthLengths[order[codeLengthCount - 1]] == 0; codeLengthCount--)
            {
            }
            HuffmanCode[] codeLengthCodes = HuffmanTables.BuildCodes(codeLengthLengths);
            // Example: 261 literals, 10 distances and 15 kept symbols give 4, 9 and 11, in 5, 5
            // and 4 bits.
            bits.WriteBits(literalCount - 257, 5);
            bits.WriteBits(distanceCount - 1, 5);
            bits.WriteBits(codeLengthCount - 4, 4);
            for (int i = 0; i < codeLengthCount; i++)
            {
                bits.WriteBits(codeLengthLengths[order[i]], 3);
            }
            for (int i = 0; i < encoded.Length; i++)
            {
                int symbol = encoded[i];
                HuffmanCode code = codeLengthCodes[symbol];
                bits.WriteReversedBits(code.Code, code.BitLength);
                if (symbol >= 16)
                {
                    i++;
                    // The int returned by BuildCodes(symbol) is used as the bit width of the entry
                    // that follows.
                    bits.WriteBits(encoded[i], HuffmanTables.BuildCodes(symbol));
                }
            }
        }

        /// <summary>
        /// Estimates the size of WriteTrees' output in bits. Literal and distance lengths are coded
        /// separately here, so no run spans both as it may in WriteTrees, and the estimate can
        /// differ from the bits actually written.
        /// </summary>
        private int ComputeTreeCost(int[] literalLengths, int[] distanceLengths)
        {
            int[] codeLengthCounts = new int[19];
            int extraBits = 0;
            int literalCount = 286;
            for (; literalCount > 257 && literalLengths[literalCount - 1] == 0; literalCount--)
            {
            }
            int[] literalEncoded = HuffmanTables.BuildCodes(literalLengths, 0, literalCount);
            for (int i = 0; i < literalEncoded.Length; i++)
            {
                codeLengthCounts[literalEncoded[i]]++;
                if (literalEncoded[i] >= 16)
                {
                    // Adds the bits of the entry that follows, then steps over it.
                    extraBits += HuffmanTables.BuildCodes(literalEncoded[i]);
                    i++;
                }
            }
            int distanceCount = 30;
            for (; distanceCount > 1 && distanceLengths[distanceCount - 1] == 0; distanceCount--)
            {
            }
            int[] distanceEncoded = HuffmanTables.BuildCodes(distanceLengths, 0, distanceCount);
            for (int i = 0; i < distanceEncoded.Length; i++)
            {
                codeLengthCounts[distanceEncoded[i]]++;
                if (distanceEncoded[i] >= 16)
                {
                    extraBits += HuffmanTables.BuildCodes(distanceEncoded[i]);
                    i++;
                }
            }
            int[] codeLengthLengths = HuffmanTables.BuildLengths(codeLengthCounts);
            int cost = HuffmanTables.ComputeCost(codeLengthCounts, codeLengthLengths);
            int[] order = HuffmanTables.CodeLengthOrder;
            int codeLengthCount = 19;
            for (; codeLengthCount > 4 && codeLengthLengths[order[codeLengthCount - 1]] == 0; codeLengthCount--)
            {
            }
            int storedCount = codeLengthCount - 4;
            // 14 is the 5 + 5 + 4 count bits, and each kept symbol adds 3 bits. Example: 19 kept
            // gives 14 + 57 = 71, plus the coded symbols and their extras.
            return 14 + (storedCount + 4) * 3 + cost + extraBits;
        }
    }

    /// <summary>
    /// Tuning values. NiceLength of 0 or less turns matching off entirely. Below MaxLazy the next
    /// position is also tried. Reaching GoodLength quarters the chain limit. MaxChainLength caps
    /// the number of candidates examined.
    /// </summary>
    private sealed class MatchConfig
    {
        public static readonly MatchConfig Default = new MatchConfig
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

    private sealed class LzMatchFinder
    {
        private SlidingWindow window;
        private HashChain hashChain;
        private MatchConfig config;
        /// <summary>
        /// Window offset up to which positions have been put into hashChain. Later positions are
        /// hashed on the next Tokenize call, once the bytes after them exist.
        /// </summary>
        private int hashedUpTo;

        internal MatchConfig Config
        {
            get
            {
                return config;
            }
        }

        internal LzMatchFinder()
            : this(MatchConfig.Default)
        {
        }

        internal LzMatchFinder(MatchConfig config)
        {
            this.config = config;
            // The window holds twice the chain span, so after a slide 32768 bytes of history are
            // still reachable.
            window = new SlidingWindow(65536);
            hashChain = new HashChain(32768);
            hashedUpTo = 0;
        }

        /// <summary>
        /// count must be at most 32768. A slide leaves 32768 bytes in the window, and Append needs
        /// room for the whole chunk.
        /// </summary>
        public Block Tokenize(byte[] data, int offset, int count)
        {
            if (window.Position2 + count > window.WindowSize)
            {
                // Keeps only the last 32768 bytes. Example: position 60000 and count 8192 need
                // 68192 bytes, so shift is 27232 and the position drops to 32768.
                int shift = window.Position2 - 32768;
                window.Slide(shift);
                // hashedUpTo moves with the data. If the shift passes it, the unhashed bytes are
                // gone, and the chain skips over them so its positions stay in step with the
                // window.
                if (hashedUpTo >= shift)
                {
                    hashedUpTo -= shift;
                }
                else
                {
                    hashChain.Skip(shift - hashedUpTo);
                    hashedUpTo = 0;
                }
            }
            int start = window.Position2;
            window.Append(data, offset, count);
            if (hashedUpTo < start)
            {
                hashChain.InsertStrings(window.Data, hashedUpTo, start - hashedUpTo);
            }
            Block block;
            // With matching off the output is all literals, and setting hashedUpTo to start leaves
            // the new bytes to be hashed on the next call.
            if (Config.NiceLength > 0)
            {
                block = FindMatches(hashChain, window.Data, start, count, out hashedUpTo);
            }
            else
            {
                block = EmitLiterals(window.Data, start, count);
                hashedUpTo = start;
            }
            return block;
        }

        private Block EmitLiterals(byte[] data, int start, int count)
        {
            Block block = new Block();
            for (int i = 0; i < count; i++)
            {
                block.AddLiteral(data[start + i]);
            }
            return block;
        }

        private Block FindMatches(HashChain chain, byte[] data, int start, int count, out int hashedEnd)
        {
            Block block = new Block();
            Match2? pending = null;
            int index = 0;
            // Stops two short of the end because Hash reads three bytes at each position. The last
            // bytes become literals below.
            while (index < count - 2)
            {
                HashChain.MatchCandidate candidate = chain.FindMatch(data, start + index);
                if (candidate != null)
                {
                    Match2 match;
                    // A match deferred in the previous step is used as found, without searching
                    // again.
                    if (pending.HasValue)
                    {
                        match = pending.Value;
                        pending = null;
                    }
                    else
                    {
                        match = FindLongestMatch(data, start, count, index, candidate, 3);
                    }
                    bool useMatch = match.Length2 >= 3;
                    // A match shorter than MaxLazy gives way to a strictly longer match at the
                    // next position. This byte becomes a literal, and that match is used on the
                    // next pass.
                    if (useMatch && index < count - 3 && match.Length2 < config.MaxLazy)
                    {
                        HashChain.MatchCandidate nextCandidate = chain.FindMatch(data, start + index + 1);
                        if (nextCandidate != null)
                        {
                            Match2 nextMatch = FindLongestMatch(data, start, count, index + 1, nextCandidate, match.Length2 + 1);
                            if (nextMatch.Length2 > match.Length2)
                            {
                                pending = nextMatch;
                                useMatch = false;
                            }
                        }
                    }
                    if (useMatch)
                    {
                        // match.Distance holds a position, so the backward distance is index minus
                        // it. Example: index 100 with candidate distance 40 gives position 60, and
                        // so AddMatch(40, length).
                        block.AddMatch(index - match.Distance, match.Length2);
                        // Only the match start is hashed. Skip moves the chain past the other
                        // matched bytes so it stays in step with index.
                        chain.InsertString(data, start + index);
                        index += match.Length2;
                        chain.Skip(match.Length2 - 1);
                    }
                    else
                    {
                        block.AddLiteral(data[start + index]);
                        chain.InsertString(data, start + index);
                        index++;
                    }
                }
                else
                {
                    block.AddLiteral(data[start + index]);
                    chain.InsertString(data, start + index);
                    index++;
                }
            }
            // The unhashed tail is reported back, so Tokenize inserts it once more data follows.
            hashedEnd = start + index;
            for (; index < count; index++)
            {
                block.AddLiteral(data[start + index]);
            }
            return block;
        }

        /// <summary>
        /// Walks the candidate chain from nearest to farthest. It stops at NiceLength, at the end
        /// of the chunk or after chainLimit steps. Each comparison made while the best length is at
        /// least GoodLength quarters the limit again: 256, then 64, then 16.
        /// </summary>
        private Match2 FindLongestMatch(byte[] data, int start, int count, int index, HashChain.MatchCandidate candidate, int minLength)
        {
            int chainLimit = config.MaxChainLength;
            int bestLength = 0;
            int bestPosition = -1;
            int steps = 0;
            // probe is the first offset that must also match to beat the best so far. Checking
            // that byte first rejects most candidates cheaply; for minLength 3 it starts at 2.
            int probe = minLength - 1;
            int current = start + index;
            while (candidate.Next())
            {
                int length = 0;
                int position = index - candidate.Distance;
                if (index + probe >= count)
                {
                    break;
                }
                int other = start + position;
                if (data[other + probe] == data[current + probe])
                {
                    // A match is capped at 258 bytes and at the end of the chunk.
                    for (; length < 258 && (index + length < count && data[other + length] == data[current + length]); length++)
                    {
                    }
                    // The test is >=, so on equal lengths a candidate farther along the chain
                    // replaces the earlier one.
                    if (length >= bestLength)
                    {
                        bestLength = length;
                        probe = length;
                        bestPosition = position;
                        if (bestLength >= config.NiceLength)
                        {
                            break;
                        }
                    }
                    if (bestLength >= config.GoodLength)
                    {
                        chainLimit >>= 2;
                    }
                }
                if (++steps >= chainLimit)
                {
                    break;
                }
            }
            // Returns length 0 and position -1 when nothing matched, and FindMatches then writes a
            // literal.
            return new Match2 { Length2 = bestLength, Distance = bestPosition };
        }

        internal struct Match2
        {
            public int Distance;
            public int Length2;
        }
    }

    /// <summary>
    /// heads holds, for each of 256 hash buckets, the position of the newest string, with 65535
    /// marking an empty bucket. links is a ring indexed by position modulo windowSize that holds
    /// the gap back to the previous string with the same hash; 0 ends the chain.
    /// </summary>
    private sealed class HashChain
    {
        private int windowSize;
        private ushort[] links;
        private int[] heads;
        /// <summary>
        /// Advances once for every position inserted or skipped, so the difference between two
        /// positions is a distance in the window.
        /// </summary>
        private int position;

        internal HashChain(int size)
        {
            windowSize = size;
            links = new ushort[windowSize];
            heads = new int[256];
            for (int i = 0; i < 256; i++)
            {
                heads[i] = 65535;
            }
        }

        internal MatchCandidate FindMatch(byte[] data, int index)
        {
            int hash = Hash(data, index);
            // Returns no candidate when the bucket is empty or its newest string lies more than
            // windowSize back.
            if (heads[hash] == 65535 || position - heads[hash] > windowSize)
            {
                return null;
            }
            return new MatchCandidate(this, position - heads[hash]);
        }

        internal void InsertString(byte[] data, int index)
        {
            int hash = Hash(data, index);
            int slot = position % windowSize;
            // A gap of windowSize or more is out of reach, so it is stored as 0 and the chain ends
            // there.
            if (heads[hash] == 65535 || position - heads[hash] >= windowSize)
            {
                links[slot] = 0;
            }
            else
            {
                links[slot] = (ushort)(position - heads[hash]);
            }
            heads[hash] = position;
            // Rebases before the counter grows too large. Example: at 16777216 with windowSize
            // 32768, shift is 16744448 and position becomes 32768. Using a multiple of windowSize
            // keeps every links slot at the same index.
            if (++position >= 16777216)
            {
                int shift = position - windowSize;
                shift -= shift % windowSize;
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

        internal void InsertStrings(byte[] data, int index, int count)
        {
            for (int i = 0; i < count; i++)
            {
                InsertString(data, index + i);
            }
        }

        /// <summary>
        /// Moves position forward without recording the skipped strings, so they never become
        /// candidates.
        /// </summary>
        internal void Skip(int count)
        {
            position += count;
        }

        /// <summary>
        /// Adds three bytes and keeps the low 8 bits. Example: 200 + 100 + 10 = 310, which hashes
        /// to 54.
        /// </summary>
        private static int Hash(byte[] data, int index)
        {
            return (byte)(data[index] + data[index + 1] + data[index + 2]);
        }

        /// <summary>
        /// Iterates backward distances. The first Next returns the starting distance. Each later
        /// call adds the link stored at that string, ending on a 0 link or once past windowSize.
        /// Example: distance 5 with a link of 7 gives 12.
        /// </summary>
        internal sealed class MatchCandidate
        {
            private HashChain chain;
            private int distance;
            private int state;

            internal int Distance
            {
                get
                {
                    return distance;
                }
            }

            internal MatchCandidate(HashChain chain, int distance)
            {
                this.chain = chain;
                this.distance = distance;
            }

            internal bool Next()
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
                ushort step = chain.links[(chain.position - distance) % chain.windowSize];
                if (step != 0)
                {
                    distance += step;
                    if (distance <= chain.windowSize)
                    {
                        return true;
                    }
                }
                state = 2;
                return false;
            }
        }
    }

    private sealed class SlidingWindow
    {
        private int size;
        private byte[] data;
        private int position;

        public byte[] Data
        {
            get
            {
                return data;
            }
        }

        public int WindowSize
        {
            get
            {
                return size;
            }
        }

        public int Position2
        {
            get
            {
                return position;
            }
        }

        public SlidingWindow(int size)
        {
            this.size = size;
            data = new byte[size];
            position = 0;
        }

        /// <summary>
        /// position + count must not exceed size, or Array.Copy throws.
        /// </summary>
        public void Append(byte[] source, int offset, int count)
        {
            Array.Copy(source, offset, data, position, count);
            position += count;
        }

        /// <summary>
        /// Moves bytes amount through position - 1 to the front. Example: amount 27232 at position
        /// 60000 keeps 32768 bytes.
        /// </summary>
        public void Slide(int amount)
        {
            Array.Copy(data, amount, data, 0, Position2 - amount);
            position -= amount;
        }
    }

    /// <summary>
    /// symbolCount counts the input bytes covered, not tokens: 1 per literal and the full length
    /// per match.
    /// </summary>
    public sealed class Block
    {
        internal int symbolCount;
        internal IntList tokens = new IntList();
        internal IntList extraBits = new IntList();

        public void AddLiteral(byte value)
        {
            tokens.qf(value);
            symbolCount++;
        }

        /// <summary>
        /// Adds four tokens in this order: length code, length extra value, distance code, distance
        /// extra value. Their bit widths go to extraBits. WriteTokens reads them back in the same
        /// order.
        /// </summary>
        public void AddMatch(int distance, int length)
        {
            int lengthCode, lengthExtra, lengthBits;
            HuffmanTables.GetLengthCode(length, out lengthCode, out lengthExtra, out lengthBits);
            int distanceCode, distanceExtra, distanceBits;
            HuffmanTables.GetDistanceCode(distance, out distanceCode, out distanceExtra, out distanceBits);
            tokens.qf((ushort)lengthCode);
            tokens.qf((ushort)lengthExtra);
            extraBits.qf((byte)lengthBits);
            tokens.qf((ushort)distanceCode);
            tokens.qf((ushort)distanceExtra);
            extraBits.qf((byte)distanceBits);
            symbolCount += length;
        }

        /// <summary>
        /// Covers no input bytes, so symbolCount is unchanged.
        /// </summary>
        internal void AddEndOfBlock()
        {
            tokens.qf(256);
        }
    }

    /// <summary>
    /// Packs bits least-significant first. Between calls bitBuffer holds fewer than 8 pending bits,
    /// and bitCount says how many.
    /// </summary>
    private sealed class BitWriter
    {
        private uint bitBuffer;
        private int bitCount;
        private Stream stream;

        internal Stream Stream
        {
            get
            {
                return stream;
            }
        }

        /// <summary>
        /// Bits left until the next byte boundary. Example: 3 pending bits give 29 % 8 = 5, and 0
        /// pending bits give 0.
        /// </summary>
        internal int PaddingBits
        {
            get
            {
                return (32 - bitCount) % 8;
            }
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
        /// The checked cast throws OverflowException for a negative value. Example: 3 pending bits
        /// plus 5 new ones make one full byte, so one byte is written and 0 bits stay pending.
        /// </summary>
        internal void WriteBits(int value, int count)
        {
            uint buffer = bitBuffer | checked((uint)value) << bitCount;
            int total = bitCount + count;
            for (; total >= 8; total -= 8)
            {
                Stream.WriteByte((byte)buffer);
                buffer >>= 8;
            }
            bitBuffer = buffer;
            bitCount = total;
        }

        /// <summary>
        /// Reverses the lowest count bits, so that the code's highest bit goes out first. Example:
        /// 110 with count 3 becomes 011.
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
        /// Writes the partial byte padded with zero bits; does nothing when no bits are pending.
        /// </summary>
        internal void AlignToByte()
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
