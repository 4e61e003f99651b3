/*
 * Kinds of save slot, serialized with protobuf-net. The explicit ProtoEnum value is what gets
 * stored, so reordering the members keeps old saves readable, while changing a Value breaks them.
 */
using ProtoBuf;

namespace Beldavik.Saving
{
    [ProtoContract]
    public enum SaveGameType
    {
        [ProtoEnum(Value = 0, Name = "ManualSave")]
        ManualSave, 

        [ProtoEnum(Value = 1, Name = "AutoSave")]
        AutoSave, 

        [ProtoEnum(Value = 2, Name = "QuickSave")]
        QuickSave, 

        [ProtoEnum(Value = 3, Name = "Checkpoint")]
        Checkpoint
    }
}
