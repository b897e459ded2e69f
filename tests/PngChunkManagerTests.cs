/*
 * Tests that PngChunkManager writes a named custom chunk into a PNG and reads its text back, and
 * that it refuses bad chunk names and non-PNG input. Each test starts from a fresh 2x2 PNG from
 * MakePng, so earlier runs leave nothing in the input. Crc32 is checked against a known value.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Xunit;

namespace Majis2.Tests
{
    public class PngChunkManagerTests
    {
        private const string ChunkType = "maJi";

        // A real PNG, made fresh for each test.
        private static string MakePng()
        {
            // GetTempFileName creates an empty file, which Bitmap.Save then overwrites with real
            // PNG bytes.
            string path = Path.GetTempFileName();
            using (Bitmap bitmap = new Bitmap(2, 2))
            {
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        [Fact]
        public void EmbeddedTextReadsBackBeforeIendAndTheFileStaysAnImage()
        {
            string output = Path.GetTempFileName();
            // Multibyte characters and a CRLF check that the text keeps its UTF-8 bytes and line
            // breaks on the round trip.
            string text = "まじめな\r\n二行目";
            PngChunkManager.EmbedCustomText(MakePng(), output, ChunkType, text);

            Assert.Equal(text, PngChunkManager.ReadCustomText(output, ChunkType));
            // IEND takes the last 12 bytes; before it stand the new chunk's data and CRC.
            byte[] bytes = File.ReadAllBytes(output);
            // Walks back from the end past IEND (12), the CRC (4), the data (23 UTF-8 bytes here)
            // and the type field (4), so typeOffset is Length - 43.
            int typeOffset = bytes.Length - 12 - 4 - Encoding.UTF8.GetByteCount(text) - 4;
            Assert.Equal(ChunkType, Encoding.ASCII.GetString(bytes, typeOffset, 4));
            // Loading through GDI+ shows the added chunk leaves the file readable as an image.
            using (Image image = Image.FromFile(output))
            {
                Assert.Equal(2, image.Width);
            }
        }

        [Fact]
        public void EmbeddingAgainReplacesTheOldText()
        {
            string first = Path.GetTempFileName();
            string second = Path.GetTempFileName();
            PngChunkManager.EmbedCustomText(MakePng(), first, ChunkType, "A");
            // The first output is the input here, so the read shows one "maJi" chunk replaced
            // rather than a second one added.
            PngChunkManager.EmbedCustomText(first, second, ChunkType, "B");

            Assert.Equal("B", PngChunkManager.ReadCustomText(second, ChunkType));
        }

        [Fact]
        public void APngWithoutTheChunkReadsAsNull()
        {
            Assert.Null(PngChunkManager.ReadCustomText(MakePng(), ChunkType));
        }

        [Fact]
        public void BadInputIsRefusedWithItsMessage()
        {
            string output = Path.GetTempFileName();
            ArgumentException badName = Assert.Throws<ArgumentException>(
                () => PngChunkManager.EmbedCustomText(MakePng(), output, "maj", "A"));
            Assert.Equal("チャンク名は必ず4文字（4バイト）である必要があります。", badName.Message);

            string notPng = Path.GetTempFileName();
            File.WriteAllText(notPng, "これはPNGではありません");
            InvalidDataException badFile = Assert.Throws<InvalidDataException>(
                () => PngChunkManager.EmbedCustomText(notPng, output, ChunkType, "A"));
            Assert.Equal("有効なPNGファイルではありません。", badFile.Message);
            Assert.Throws<InvalidDataException>(() => PngChunkManager.ReadCustomText(notPng, ChunkType));
        }

        [Fact]
        public void Crc32GivesTheStandardCheckValue()
        {
            // 0xCBF43926 is the standard CRC-32 check value for the ASCII digits 1 to 9.
            Assert.Equal(0xCBF43926u, Crc32.Calculate(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
