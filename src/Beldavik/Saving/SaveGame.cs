using System;
using UnityEngine;

namespace Beldavik.Saving
{

    /// <summary>
    /// Represents a save game file that exists on disk. Contains metadata
    /// about the save that must be readable without having to deserialize
    /// the entire save game file.
    /// </summary>
    [Serializable]
    [ProtoBuf.ProtoContract]
    public class SaveGame : IComparable, ISaveGame
    {
        /// <summary>
        /// Save game file version number. Can be used to write a migration
        /// script if a future version of the serializable classes in a save
        /// file are incompatible with an older version.
        /// </summary>
        public const int VERSION = 1;

           /// <summary>
        /// The type of save game.
        /// </summary>
        [ProtoBuf.ProtoMember(1, IsRequired = true)]
        private SaveGameType	m_type;

        /// <summary>
        /// Name of the scene that was loaded when this save happened. Used
        /// to quickly create a placeholder scene when the player begins to
        /// load the game, and determine if the player needs to load a new
        /// level if the SaveState doesn't reference the current scene.
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        private string			m_sceneName;
		
		/// <summary>
        /// Title given to this save game.
        /// </summary>
        [ProtoBuf.ProtoMember(3)]
        private string			m_title;

        /// <summary>
        /// Is the scene being saved inside a streaming scene?
        /// </summary>
        [ProtoBuf.ProtoMember(4)]
        private bool			m_streamingScene;
		
		/// <summary>
        /// Timestamp of when the save game was created.
        /// </summary>
        [ProtoBuf.ProtoMember(5)]
        private DateTime		m_timestamp;

        /// <summary>
        /// Amount of real time played in minutes for the character that was saved.
        /// </summary>
        [ProtoBuf.ProtoMember(6)]
        public float			m_timePlayed;

        /// <summary>
        /// A unique ID to reference this save game by.
        /// </summary>
        [ProtoBuf.ProtoMember(7)]
        private string			m_uniqueID;

        /// <summary>
        /// Version of this save game.
        /// </summary>
        [ProtoBuf.ProtoMember(8)]
        private int				m_version;

        /// <summary>
        /// File path to the save game file.
        /// </summary>
        [NonSerialized]
        private string			m_savePath;

        /// <summary>
        /// File path to the screenshot taken when this save game was created.
        /// </summary>
        [NonSerialized]
        private string			m_screenshotPath;

		/// <summary>
        /// Initializes a new instance of the <see cref="SaveGame"/> class.
        /// </summary>
        public SaveGame()
		{
			// Defaults match a fresh manual save; Create sets the title, type, ID and paths
			// afterward.
			m_type				= SaveGameType.ManualSave;
			m_sceneName			= null;
			m_title				= null;
			m_savePath			= null;
            m_screenshotPath	= null;
			m_streamingScene	= false;
			// Takes local time, so ordering by timestamp can shift when the machine's clock or
			// time zone changes between saves.
			m_timestamp			= DateTime.Now;
			m_timePlayed        = 0;
			m_uniqueID			= null;
			// Set to the current VERSION on construction; a deserialized save then has it
			// overwritten with the stored value, which is what lets old files be told apart.
			m_version			= VERSION;
		}

        /// <summary>
        /// Saved type of this save game.
        /// </summary>
        public SaveGameType Type
		{
			get { return m_type; }
			set { m_type = value; }
		}

        /// <summary>
        /// The name of the scene at the time of saving.
        /// </summary>
        public string SceneName
		{
			get { return m_sceneName; }
			set { m_sceneName = value; }
		}

		/// <summary>
        /// The title of this save game.
        /// </summary>
        public string Title
		{
			get { return m_title; }
			set { m_title = value; }
		}

		/// <summary>
        /// Unique ID that identifies this save game.
        /// </summary>
        public string UniqueID
		{
			get { return m_uniqueID; }
			set { m_uniqueID = value; }
		}
		
		/// <summary>
        /// Path to the save game file on disk.
        /// </summary>
        public string SavePath
		{
			get { return m_savePath; }
			set { m_savePath = value; }
		}

        /// <summary>
        /// Path to the screenshot taken when the save game was created.
        /// </summary>
        public string ScreenshotPath
		{
			get { return m_screenshotPath; }
			set { m_screenshotPath = value; }
		}

		/// <summary>
        /// Is the scene being saved inside a streaming scene
        /// </summary>
        public bool StreamingScene
		{
			get { return m_streamingScene; }
			set { m_streamingScene = value; }
		}
		
		/// <summary>
        /// The timestamp of when this save game was created.
        /// </summary>
        public DateTime Timestamp
		{
			get { return m_timestamp; }
			set { m_timestamp = value; }
		}

        /// <summary>
        /// The amount of time played in game minutes
        /// </summary>
        public float TimePlayed
        {
            get { return m_timePlayed; }
            set { m_timePlayed = value; }
        }

        /// <summary>
        /// Version number of this save game.
        /// </summary>
        public int Version
		{
			get { return m_version; }
			set { m_version = value; }
		}

        /// <summary>
        /// Orders saves by timestamp, oldest first. A non-SaveGame or null argument compares as
        /// equal rather than throwing.
        /// </summary>
        public int CompareTo( object obj )
		{
            if (obj is SaveGame)
            {
                return m_timestamp.CompareTo(((SaveGame)obj).m_timestamp);
            }
			return 0;
        }

        /// <summary>
        /// Creates a new save game.
        /// </summary>
        /// <param name="saveGameType">The type of save game.</param>
        /// <returns>A save game or null if one could not be created.</returns>
        public static SaveGame Create(CharacterProfile profile, SaveGameType saveGameType = SaveGameType.ManualSave)
        {
            // The enum name becomes the title, so an autosave made this way is titled after its
            // type.
            return Create(profile, saveGameType.ToString(), saveGameType);
        }
        
        /// <summary>
        /// Creates a new save game.
        /// </summary>
        /// <param name="profile">The character profile to attach the save game to.</param>
        /// <param name="title">The title to give the save game.</param>
        /// <param name="saveGameType">The type of save game.</param>
        /// <returns>A save game or null if one could not be created.</returns>
        public static SaveGame Create(CharacterProfile profile, string title, SaveGameType saveGameType = SaveGameType.ManualSave)
        {
            // A null profile yields null, since the save path depends on the profile folder.
            if (profile != null)
            {
                SaveGame saveGame = new SaveGame();
                saveGame.Title = title;
                saveGame.Type = saveGameType;
                saveGame.UniqueID = SaveSystemUtils.GetUniqueID();
                saveGame.SavePath = SaveSystemUtils.GetSavePath(profile, saveGame.Type, saveGame.UniqueID);
                // The screenshot sits next to the save file, differing only by a png extension, so
                // deleting or moving one should treat both together.
                saveGame.ScreenshotPath = SaveSystemUtils.ChangeExtension(saveGame.SavePath, "png");
                return saveGame;
            }
            return null;
        }
    }
}
