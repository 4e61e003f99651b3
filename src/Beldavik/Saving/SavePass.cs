using ProtoBuf;

namespace Beldavik.Saving
{
    /// <summary>
    /// Defines whether a GameObject's state and behaviours will need to be recreated
    /// to restore the state of the game (Active) or not (Passive)
    /// 
    /// Passive -> For storing GameObject's runtime state. (position, rotation, visibility, script state, etc) 
    /// Active  -> For storing GameObject's runtime state and, if GameObject was dynamically created or destroyed during runtime,
    ///            to restore its physical existence too.
    /// </summary>
    [ProtoContract]
    public enum SavePass
    {
        /// <summary>
        /// No member is zero, so default(SavePass) is neither pass. The protobuf values 1 and 2 are
        /// stored in saves and must not change.
        /// </summary>
        [ProtoEnum(Value = 1, Name = "Passive")] Passive = 1,
        [ProtoEnum(Value = 2, Name = "Active")] Active = 2,
    }
}
