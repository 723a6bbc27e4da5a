/*
 * Exchanges a text message with another process through a named memory-mapped file that must
 * already exist. The layout used is a 32-bit byte count at offset 0 and the message bytes from
 * offset 8. Reads decode those bytes as UTF-8 and trim them, while writes store ASCII bytes and
 * then the new count.
 */
using System;
using System.Text;
using System.IO.MemoryMappedFiles;

namespace DatevDocumentManagement
{
    public class MapMem
    {
        public string MappedMemName;

        public MapMem(string memoryName)
        {
            MappedMemName = memoryName;
        }

        public string ReadMappedMemory()
        {
            using (var mmf = MemoryMappedFile.OpenExisting(MappedMemName, MemoryMappedFileRights.ReadWrite))
            {
                using (var accr = mmf.CreateViewAccessor())
                {
                    // The stored count sets the array size, so a count of 0 returns an empty
                    // string.
                    var lastByteCount = accr.ReadInt32(sizeof(Int32) * 0);

                    byte[] memory = new byte[lastByteCount];
                    accr.ReadArray(sizeof(Int64), memory, 0, lastByteCount); //ReadArray(Int64 Position, T[] Array, Int32 Offset, Int32 Count)
                    return Encoding.UTF8.GetString(memory).Trim();
                }
            }
        }

        public void WriteMappedMemory(string memoryMessage)
        {
            using (var mmf = MemoryMappedFile.OpenExisting(MappedMemName, MemoryMappedFileRights.ReadWrite))
            {
                using (var accr = mmf.CreateViewAccessor())
                {
                    var currentSize = accr.ReadInt32(sizeof(Int32) * 1);
                    int byteCount = memoryMessage.Length;
                    byte[] outBytes = new byte[byteCount];

                    // The 32-bit value at offset 4 limits the length; a longer message returns
                    // without writing, leaving the old content in place.
                    if (currentSize < memoryMessage.Length) { return; }

                    ASCIIEncoding.ASCII.GetBytes(memoryMessage, 0, memoryMessage.Length, outBytes, 0);

                    accr.Write(sizeof(Int32) * 0, byteCount);
                    accr.WriteArray(sizeof(Int64), outBytes, 0, byteCount);
                }
            }
        }
    }
}
