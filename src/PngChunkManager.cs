/*
 * Stores a UTF-8 string inside a PNG file as a custom chunk and reads it back. EmbedCustomText
 * copies the file chunk by chunk into memory, places the new chunk just before IEND, and drops any
 * older chunks of the same type. ReadCustomText walks the chunks until the type matches. Both
 * methods check the signature through ReadPngBytes and decode big-endian lengths, while
 * CreateChunk builds the length, type, data and CRC-32 fields.
 */
using System;
using System.IO;
using System.Text;

namespace Majis2
{
    public static class PngChunkManager
    {
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        // 文字列をIENDチャンクの直前に埋め込む関数
        public static void EmbedCustomText(string inputPath, string outputPath, string chunkType, string text)
        {
            // The check counts characters, and CreateChunk later copies exactly four bytes of the
            // ASCII encoding into the chunk.
            if (chunkType.Length != 4)
            {
                throw new ArgumentException("チャンク名は必ず4文字（4バイト）である必要があります。");
            }

            byte[] originalPngBytes = ReadPngBytes(inputPath);

            using (MemoryStream inputStream = new MemoryStream(originalPngBytes))
            using (BinaryReader reader = new BinaryReader(inputStream))
            using (MemoryStream outputStream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(outputStream))
            {
                // The eight signature bytes are copied unchanged, since ReadPngBytes has already
                // verified them.
                writer.Write(reader.ReadBytes(PngSignature.Length));
                bool inserted = false;

                while (inputStream.Position < inputStream.Length)
                {
                    // PNG stores chunk lengths big-endian, so on little-endian machines the bytes
                    // are reversed before conversion; for example, 00 00 00 0D reads as 13.
                    byte[] lenBytes = reader.ReadBytes(4);
                    if (BitConverter.IsLittleEndian) Array.Reverse(lenBytes);
                    uint length = BitConverter.ToUInt32(lenBytes, 0);

                    byte[] typeBytes = reader.ReadBytes(4);
                    string type = Encoding.ASCII.GetString(typeBytes);

                    byte[] data = reader.ReadBytes((int)length);
                    // The original CRC is kept and written back as is, because each copied chunk
                    // is reproduced byte for byte.
                    byte[] crcBytes = reader.ReadBytes(4);

                    // The inserted flag allows only one insertion, and the IEND chunk itself is
                    // still copied after the new chunk.
                    if (type == "IEND" && !inserted)
                    {
                        byte[] newChunk = CreateChunk(chunkType, text);
                        writer.Write(newChunk);
                        inserted = true;
                    }

                    // An old chunk of the new chunk's type is dropped, so the output holds only the
                    // new text.
                    if (type == chunkType) continue;

                    // Re-encoding the parsed length big-endian gives back the same four bytes that
                    // were read.
                    byte[] lenBytesOut = BitConverter.GetBytes(length);
                    if (BitConverter.IsLittleEndian) Array.Reverse(lenBytesOut);
                    writer.Write(lenBytesOut);
                    writer.Write(typeBytes);
                    writer.Write(data);
                    writer.Write(crcBytes);
                }

                // The whole input was read into memory by ReadPngBytes, so outputPath may be the
                // same file as inputPath.
                File.WriteAllBytes(outputPath, outputStream.ToArray());
            }
        }

        // 埋め込んだ文字列を読み込む関数
        public static string ReadCustomText(string filePath, string chunkType)
        {
            byte[] fileBytes = ReadPngBytes(filePath);
            using (MemoryStream stream = new MemoryStream(fileBytes))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                reader.ReadBytes(PngSignature.Length);

                while (stream.Position < stream.Length)
                {
                    byte[] lenBytes = reader.ReadBytes(4);
                    if (BitConverter.IsLittleEndian) Array.Reverse(lenBytes);
                    uint length = BitConverter.ToUInt32(lenBytes, 0);

                    byte[] typeBytes = reader.ReadBytes(4);
                    string type = Encoding.ASCII.GetString(typeBytes);

                    // Only the first chunk of the matching type is decoded as UTF-8; if no chunk
                    // matches, the loop ends and null is returned.
                    if (type == chunkType)
                    {
                        byte[] data = reader.ReadBytes((int)length);
                        return Encoding.UTF8.GetString(data);
                    }
                    else
                    {
                        // Skipping a chunk moves past its data and its four CRC bytes, and the CRC
                        // is not checked.
                        stream.Position += (length + 4);
                    }
                }
            }
            return null;
        }

        // Reads a whole file, rejecting it unless it starts with the PNG signature.
        private static byte[] ReadPngBytes(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            // A file shorter than eight bytes makes AsSpan throw before the comparison.
            if (!bytes.AsSpan(0, PngSignature.Length).SequenceEqual(PngSignature))
            {
                throw new InvalidDataException("有効なPNGファイルではありません。");
            }
            return bytes;
        }

        private static byte[] CreateChunk(string chunkType, string text)
        {
            byte[] typeBytes = Encoding.ASCII.GetBytes(chunkType);
            byte[] dataBytes = Encoding.UTF8.GetBytes(text);

            // The length counts UTF-8 bytes rather than characters, so three Japanese characters
            // give a length of 9.
            byte[] lengthBytes = BitConverter.GetBytes(dataBytes.Length);
            if (BitConverter.IsLittleEndian) Array.Reverse(lengthBytes);

            // The CRC covers the type and the data but not the length field, as the PNG format
            // defines.
            byte[] crcInput = new byte[4 + dataBytes.Length];
            Buffer.BlockCopy(typeBytes, 0, crcInput, 0, 4);
            Buffer.BlockCopy(dataBytes, 0, crcInput, 4, dataBytes.Length);

            byte[] crcBytes = BitConverter.GetBytes(Crc32.Calculate(crcInput));
            if (BitConverter.IsLittleEndian) Array.Reverse(crcBytes);

            // The chunk is laid out as 4 length bytes, 4 type bytes, the data and 4 CRC bytes, so
            // the text "abc" gives a 15-byte chunk.
            byte[] chunk = new byte[4 + 4 + dataBytes.Length + 4];
            Buffer.BlockCopy(lengthBytes, 0, chunk, 0, 4);
            Buffer.BlockCopy(typeBytes, 0, chunk, 4, 4);
            Buffer.BlockCopy(dataBytes, 0, chunk, 8, dataBytes.Length);
            Buffer.BlockCopy(crcBytes, 0, chunk, 8 + dataBytes.Length, 4);

            return chunk;
        }
    }
}
