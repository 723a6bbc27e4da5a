namespace BelvaTo
{
    using System;
    using System.IO.MemoryMappedFiles;
    using System.Text;


    /// <summary>
    /// Shared memory layout: Int32 payload length at offset 0, Int32 capacity at offset 4, UTF-8
    /// payload from offset 8. For example, writing "outlook" stores 7 at offset 0 and the bytes at
    /// 8 to 14.
    /// </summary>
    public class MapMem
    {
        public string MappedMemName; 

        public string ReadMappedMemory()
        {
            using (MemoryMappedFile mappedFile = MemoryMappedFile.OpenExisting(MappedMemName, MemoryMappedFileRights.ReadWrite))
            {
                using (MemoryMappedViewAccessor accessor = mappedFile.CreateViewAccessor())
                {
                    var post = accessor.ReadInt32(0);

                    byte[] buffer2 = new byte[post];
                    accessor.ReadArray(8, buffer2, 0, post);
                    return Encoding.UTF8.GetString(buffer2).Trim();
                }
            }
        }

        public void WriteMappedMemory(string memoryMessage)
        {
            using (MemoryMappedFile mappedFile = MemoryMappedFile.OpenExisting(MappedMemName, MemoryMappedFileRights.ReadWrite))
            {
                using (MemoryMappedViewAccessor accessor = mappedFile.CreateViewAccessor())
                {
                    int messageLength = accessor.ReadInt32(4);

                    var actMessageLength = Encoding.UTF8.GetByteCount(memoryMessage);
                    var byteMessage = new byte[actMessageLength];
                    // A message larger than the capacity at offset 4 is dropped without notice,
                    // and the previous content stays.
                    if (messageLength < actMessageLength)
                        return;
                    Encoding.UTF8.GetBytes(memoryMessage, 0, memoryMessage.Length, byteMessage, 0);

                    accessor.Write(0, actMessageLength);
                    accessor.WriteArray(8, byteMessage, 0, actMessageLength);
                }
            }
        }
    }
}
