/*
 * Implemented by models that read and write themselves through the big-endian reader and writer.
 */
namespace ZalnoRen.Common
{
    interface ICustomSerializable
    {
        void Read(CustomBinaryReader reader);
        void Write(CustomBinaryWriter writer);
    }
}
