using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ProtoBuf.Meta;
using UnityEngine;

namespace Beldavik.Saving
{
    /// <summary>
    /// The serializer the save system uses: save games through their protobuf contracts, with the
    /// engine's value types mapped field by field. The settings storage holds plain values of any
    /// type, which protobuf can't name, so it goes through the BinaryFormatter.
    /// </summary>
    public class ProtobufDataSerializer : DataSerializer
    {
        /// <summary>
        /// The game's file signature; version 2 tells these files from the BinaryFormatter ones of
        /// StandardDataSerializer (version 1).
        /// </summary>
        private static readonly byte[] FORMAT_ID = new byte[] { 0x89, 0x4E, 0x41, 0x4E, 0x41, 0x57, 0x41, 0x54, 0x41, 0x49, 0x41, 0x0D, 0x0A, 0x1A, 0x0A };
        private const byte FORMAT_VERSION = 2;

        private static RuntimeTypeModel s_model;
        private BinaryFormatter m_binaryFormatter = new BinaryFormatter { Binder = new SaveDataBinder() };

        public ProtobufDataSerializer()
        {
            if (s_model == null)
            {
                s_model = TypeModel.Create();
                s_model.Add(typeof(Vector2), false).Add("x", "y");
                s_model.Add(typeof(Vector3), false).Add("x", "y", "z");
                s_model.Add(typeof(Quaternion), false).Add("x", "y", "z", "w");
            }
        }

        protected override byte[] FormatID { get { return FORMAT_ID; } }

        protected override byte FormatVersion { get { return FORMAT_VERSION; } }

        protected override void Serialize(Stream stream, SaveState saveState)
        {
            s_model.Serialize(stream, saveState);
        }

        protected override void Serialize(Stream stream, DataStorage saveData)
        {
            m_binaryFormatter.Serialize(stream, saveData);
        }

        protected override void Deserialize(Stream stream, out SaveState saveState)
        {
            saveState = s_model.Deserialize(stream, null, typeof(SaveState)) as SaveState;
        }

        protected override void Deserialize(Stream stream, out DataStorage saveData)
        {
            saveData = m_binaryFormatter.Deserialize(stream) as DataStorage;
        }

        protected override void WriteSaveGameHeader(BinaryWriter writer, SaveGame saveGame)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                s_model.Serialize(ms, saveGame);
                byte[] bytes = ms.ToArray();
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
        }

        protected override SaveGame ReadSaveGameHeader(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            using (MemoryStream ms = new MemoryStream(reader.ReadBytes(length)))
            {
                return s_model.Deserialize(ms, null, typeof(SaveGame)) as SaveGame;
            }
        }
    }
}
