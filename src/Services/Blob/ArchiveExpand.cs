/*
 * Expands LZW-style data stored as 16-bit little-endian codes, where values below 256 are literal
 * bytes, 256 ends the stream and 257 upward name dictionary entries built while decoding. Expand
 * reads codes through GetInt and turns each one into bytes with DecodeString, which walks the
 * prefix tables into _stack in reverse. It then copies those bytes out and adds one new entry per
 * code. The tables are instance fields, so concurrent calls on one instance share them.
 */
using System;
using System.IO;

namespace Briraria.Delo.Platform.Storage.Services.Blob
{
    /// <summary>
    /// Класс для декомпрессии архива.
    /// </summary>
    public class ArchiveExpand
    {
        #region Declarations

        private const int TableSize = 69001;
        private const ushort MaxCode = ushort.MaxValue;
        private const ushort EndOfStream = 256;
        private const ushort FirstCode = 257;

        /// <summary>
        /// The dictionary is held as parallel arrays indexed by code: _strCode holds an entry's
        /// prefix code and _char its last byte, while _stack receives a decoded string back to
        /// front.
        /// </summary>
        private ushort[] _strCode = new ushort[TableSize];
        private byte[] _char = new byte[TableSize];
        private byte[] _stack = new byte[TableSize];

        #endregion // Declarations

        #region Methods

        /// <summary>
        /// Follows prefix links from Code down to a literal, writing bytes from Index onward in
        /// reverse order, and returns the index after the last byte written. For an entry for "AB"
        /// (prefix 'A', char 'B') it writes 'B' then 'A' and returns Index+2.
        /// </summary>
        private ushort DecodeString(ushort Index, ushort Code)
        {
            while (Code > 255)
            {
                _stack[Index++] = _char[Code];
                Code = _strCode[Code];
            }

            _stack[Index++] = (byte) Code;

            return Index;
        }

        private ushort GetInt(byte[] compressed, int pos)
        {
            // pos counts codes, so bytes pos*2 and pos*2+1 must both exist; the long cast keeps
            // pos*2+1 from overflowing int.
            if ((long)pos * 2 + 1 >= compressed.Length)
            {
                throw new InvalidDataException("Неожиданный конец сжатых данных.");
            }

            // The low byte comes first: bytes 0x01, 0x01 give 257.
            return (ushort)(compressed[pos * 2] + 256 * compressed[pos * 2 + 1]);
        }

        /// <summary>
        /// Разжатие массива.
        /// </summary>
        /// <param name="compressed"> Сжатый массив. </param>
        /// <param name="uncompressed"> Разжатый массив. </param>
        /// <param name="count"> Количество байт, требуемых для распаковки. </param>
        /// <returns> Количество данных. </returns>
        public int Expand(byte[] compressed, byte[] uncompressed, int count)
        {
            byte
                C;

            ushort
                FreeCode = FirstCode,
                NextCode,
                OldCode;

            int
                i,
                wIndex = 0,
                lCounter = 0;

            if (count < 1)
            {
                return 0;
            }

            // The first code has no previous string, so it is emitted as a single byte without
            // adding a dictionary entry.
            OldCode = GetInt(compressed, wIndex++);

            if (OldCode == EndOfStream)
            {
                return 0;
            }

            C = (byte) OldCode;

            if (uncompressed.Length < 1)
            {
                throw new InvalidDataException("Недостаточный размер буфера для распаковки.");
            }

            uncompressed[lCounter++] = C;

            // count is the number of compressed bytes to consume; with count 6 the codes at
            // positions 0, 1 and 2 are read.
            while (wIndex * 2 < count)
            {
                NextCode = GetInt(compressed, wIndex++);

                if (NextCode == EndOfStream)
                {
                    break;
                }

                if (NextCode > FreeCode)
                {
                    throw new InvalidDataException("Некорректный код в сжатых данных.");
                }

                // A code equal to FreeCode is the one about to be defined. Its string is the
                // previous string followed by that string's first byte, so C goes at _stack[0],
                // which is copied out last.
                if (NextCode == FreeCode)
                {
                    _stack[0] = C;
                    i = DecodeString(1, OldCode);
                }
                else
                {
                    i = DecodeString(0, NextCode);
                }

                // The stack is reversed, so its top holds the first byte of the decoded string;
                // that byte becomes C for the next entry.
                C = _stack[i - 1];

                if (lCounter + i > uncompressed.Length)
                {
                    throw new InvalidDataException("Недостаточный размер буфера для распаковки.");
                }

                while (i > 0)
                {
                    uncompressed[lCounter++] = _stack[--i];
                }

                // The new entry is the previous string plus the first byte of the current one.
                // Once FreeCode reaches 65535 the dictionary stops growing, and later codes reuse
                // existing entries.
                if (FreeCode < MaxCode)
                {
                    _strCode[FreeCode] = OldCode;
                    _char[FreeCode] = C;
                    FreeCode++;
                }

                OldCode = NextCode;
            }

            return lCounter;
        }

        #endregion // Methods
    }
}
