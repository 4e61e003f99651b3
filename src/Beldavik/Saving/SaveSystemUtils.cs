/*
 * Builds the on-disk layout for saves and settings, checks whether saving is allowed, and moves
 * screenshots and save bytes between files and textures. Paths nest from one root:
 * GetPersistentDataFolder picks the root, GetSaveFolder adds "/Saves", GetProfileFolder adds a
 * profile name, and save file names join the save type, a unique ID and the "sav" extension. The
 * file helpers catch exceptions, log them and report failure through a false or null result.
 * CreateDirectory returns nothing. The texture helpers make a render texture active to read its
 * pixels and then put the previous one back.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Beldavik.Saving
{
	public static class SaveSystemUtils
	{
		// definitions
		private const string SAVE_FILE_EXTENSION = "sav";
		/// <summary>
		/// Used as the search pattern for Directory.GetFiles, so only files ending in .sav are
		/// listed.
		/// </summary>
		private const string SAVE_FILE_PATTERN = "*." + SAVE_FILE_EXTENSION;
		
		/// <summary>
		/// False when no player controller instance exists, and also when the player reports that
		/// saving is not allowed.
		/// </summary>
		public static bool CanGameBeSaved
		{
			get
			{
				var player = PlayerController.GetInstance();
				if ( player != null && player.CanGameBeSaved )
				{
					return true;
				}
				
				return false;
			}
		}
		
		public static string GetUniqueID()
		{
			// The "N" format gives 32 hex digits with no hyphens, which fits inside a file name as
			// it is.
			return Guid.NewGuid().ToString( "N" );
		}
		
		public static string GetActiveSceneName()
		{
			return SceneManager.GetActiveScene().name;
		}
		
		public static bool IsActiveSceneStreamable()
		{
			return StreamingPlayerSpawner.Exists;
		}
		
		public static string[] GetAllSubFolders( string folder )
		{
			return Directory.GetDirectories( folder );
		}
		
		public static string[] GetAllSaveFilesInFolder( string folder )
		{
			return Directory.GetFiles( folder, SAVE_FILE_PATTERN );
		}
		
		public static string GetFileName( string path )
		{
			return Path.GetFileName( path );
		}
		
		public static string GetFileNameWithoutExtension( string path )
		{
			return Path.GetFileNameWithoutExtension( path );
		}
		
		public static string GetFolderName( string path )
		{
			return Path.GetDirectoryName( path );
		}
		
		public static string ChangeExtension( string filename, string extension )
		{
			return Path.ChangeExtension( filename, extension );
		}
		
		public static void CreateDirectory( string folder )
		{
			// Any exception, such as one for a missing permission, is caught and dropped, so the
			// caller cannot tell whether the folder exists afterwards.
			try
			{
				if ( !Directory.Exists( folder ) )
				{
					Directory.CreateDirectory( folder );
				}
			}
			catch ( Exception )
			{
			}
		}
		
		public static string GetPersistentDataFolder( SaveLocation saveLocation )
		{
			// get the appropriate path to store the save game
			if ( saveLocation == SaveLocation.GameFolder )
			{
				// get the game folder removing /game/data and adding user
				var parentDir = Directory.GetParent( Application.dataPath );
				// Backslashes become forward slashes so the later "/" joins use one separator
				// style; for example, a parent of "C:\Game" becomes "C:/Game/" and then
				// "C:/Game/User".
				var path = parentDir.FullName.Replace( '\\', '/' );
				if ( path[path.Length - 1] != '/' )
				{
					path += '/';
				}
				return ( path + "User" );
			}
			else if ( saveLocation == SaveLocation.MyDocuments )
			{
				string myDocs = Environment.GetFolderPath( Environment.SpecialFolder.MyDocuments );
				myDocs = myDocs.Replace( '\\', '/' );
				if ( myDocs[myDocs.Length - 1] != '/' )
				{
					myDocs += '/';
				}
				return ( myDocs + "My Games/Beldavik" );
			}
			
			// Any other location uses Unity's per-platform persistent data path.
			return Application.persistentDataPath;
		}
		
		public static string GetProfileFolder( SaveLocation saveLocation, string name )
		{
			return ( GetSaveFolder( saveLocation ) + "/" + name );
		}
		
		public static string GetSaveFolder( SaveLocation saveLocation )
		{
			return ( GetPersistentDataFolder( saveLocation ) + "/Saves" );
		}
		
		public static string GetSavePath( CharacterProfile profile, SaveGameType type, string uniqueID )
		{
			// For example, type ManualSave with ID "abc" gives "ManualSave_abc.sav" inside the
			// profile folder; the same inputs always yield the same path.
			string filename = string.Format( "{0}_{1}.{2}", type.ToString(), uniqueID, SAVE_FILE_EXTENSION );
			return ( profile.Path + "/" + filename );
		}
		
		public static string GetUniqueSavePath( CharacterProfile profile, SaveGameType type )
		{
			// Differs from GetSavePath only in drawing a fresh ID, so each call yields a new file
			// name.
			string filename = string.Format( "{0}_{1}.{2}", type.ToString(), GetUniqueID(), SAVE_FILE_EXTENSION );
			return ( profile.Path + "/" + filename );
		}
		
		public static string GetPersistentFolder( SaveLocation saveLocation, string folderName )
		{
			return ( GetPersistentDataFolder( saveLocation ) + "/" + folderName );
		}
		
		public static string GetUserSettingsPath( SaveLocation saveLocation )
		{
			return ( GetPersistentFolder( saveLocation, "user_settings.dat" ) );
		}

		public static bool SaveScreenshot( string filename, Texture2D screenshot )
		{
			try
			{
				// save the screenshot to file
				if ( !string.IsNullOrEmpty( filename ) && screenshot != null )
				{
					// File.Create overwrites an existing file, so writing again to the same path
					// replaces the old image.
					using ( var stream = File.Create( filename ) )
					{
						var data = ConvertTexture2DToByteArray( screenshot );
						stream.Write( data, 0, data.Length );
					}
					
					return true;
				}
				
				return false;
			}
			catch ( Exception e )
			{
				Debug.LogException( e );
				Debug.LogError( "Could not save screenshot at path: " + filename );
				return false;
			}
		}
		
		public static byte[] LoadScreenshot( string filename )
		{
			try
			{
				if ( !string.IsNullOrEmpty( filename ) && File.Exists( filename ) )
				{
					return File.ReadAllBytes( filename );
				}
				
				return null;
			}
			catch ( Exception e )
			{
				Debug.LogException( e );
				Debug.LogError( "Could not load screenshot at path: " + filename );
				return null;
			}
		}
		
		public static Texture2D ConvertRenderTextureToTexture2D( RenderTexture renderTexture )
		{
			if ( renderTexture != null )
			{
				RenderTexture oldRT = RenderTexture.active;

				// ReadPixels copies from whichever render texture is active, so the source is made
				// active for the read and the previous one is restored afterwards.
				RenderTexture.active = renderTexture;
				Texture2D texture = new Texture2D( renderTexture.width, renderTexture.height );
				texture.ReadPixels( new Rect( 0, 0, renderTexture.width, renderTexture.height ), 0, 0 );
				texture.Apply();
				RenderTexture.active = oldRT;

				return texture;
			}
			
			return null;
		}
		
		public static void ConvertRenderTextureToTexture2D( RenderTexture renderTexture, Texture2D existingTexture )
		{
			if ( renderTexture != null && existingTexture != null )
			{
				RenderTexture oldRT = RenderTexture.active;
				
				RenderTexture.active = renderTexture;
				// Resizing only when the size differs lets one texture be reused across captures;
				// the caller keeps ownership of it.
				if ( existingTexture.width != renderTexture.width || existingTexture.height != renderTexture.height )
				{
					existingTexture.Resize( renderTexture.width, renderTexture.height );
				}

				existingTexture.ReadPixels( new Rect( 0, 0, renderTexture.width, renderTexture.height ), 0, 0 );
				existingTexture.Apply();
				RenderTexture.active = oldRT;
			}
		}
		
		public static Texture2D ConvertByteArrayToTexture2D( byte[] data )
		{
			if ( data != null && data.Length > 0 )
			{
				// The 1x1 size is a placeholder, because LoadImage resizes the texture to the
				// decoded image.
				Texture2D tex = new Texture2D( 1, 1 );
				tex.LoadImage( data );
				tex.Apply();
				
				return tex;
			}
			
			return null;
		}
		
		public static void ConvertByteArrayToTexture2D( byte[] data, Texture2D existingTexture )
		{
			if ( data != null && data.Length > 0 && existingTexture != null )
			{
				existingTexture.LoadImage( data );
				existingTexture.Apply();
			}
		}
		
		public static byte[] ConvertTexture2DToByteArray( Texture2D texture )
		{
			// PNG encoding matches the .png extension used for screenshots stored beside save
			// files.
			return texture.EncodeToPNG();
		}

		public static bool WriteSaveFileBytes( SaveGame saveGame, byte[] binaryData, byte[] screenshotData )
		{
			try
			{
				// The save data is written before the screenshot, so if the second write throws,
				// the save file may already be on disk while false is returned.
				File.WriteAllBytes( saveGame.SavePath, binaryData );
				File.WriteAllBytes( saveGame.ScreenshotPath, screenshotData );
				return true;
			}
			catch ( Exception e )
			{
				Debug.LogException( e );
				return false;
			}
		}
		
		public static bool WriteSaveFileBytes( string filename, byte[] binaryData, byte[] screenshotData )
		{
			try
			{
				File.WriteAllBytes( filename, binaryData );
				// The screenshot sits beside the save file with its extension swapped; for
				// example, "Saves/x.sav" gives "Saves/x.png".
				File.WriteAllBytes( ChangeExtension( filename, "png" ), screenshotData );
				return true;
			}
			catch ( Exception e )
			{
				Debug.LogException( e );
				return false;
			}
		}
		
		public static bool ReadSaveFileBytes( SaveGame saveGame, out byte[] binaryData, out byte[] screenshotData )
		{
			try
			{
				binaryData = File.ReadAllBytes( saveGame.SavePath );
				screenshotData = File.ReadAllBytes( saveGame.ScreenshotPath );
				return true;
			}
			catch ( Exception e )
			{
				Debug.LogException( e );
				
				// Both outputs are set to null on any failure, even when the first read had
				// already succeeded.
				binaryData = null;
				screenshotData = null;
				
				return false;
			}
		}
	}
}
