/*
 * Saves and restores the state of one scene in two ways: fixed scene objects go through registered
 * GameObjectSerializer entries keyed by ID, and objects spawned at runtime from prefabs go through
 * RuntimeDataCollector components. On Awake the component registers itself with SaveSystem as the
 * runtime object manager, and on Start it asks SaveSystem to restore it from the current session,
 * so the restore runs after every Awake in the scene. Collect packs both kinds into a SceneStorage
 * that SaveState keeps per collector. Restore reads that storage back, respawns runtime objects by
 * resource ID and then discards the entry from the session.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Beldavik.Saving
{
	[ExecuteInEditMode]
	public class SceneDataCollector : UniqueDataCollector, ISceneDataCollector
	{
		[SerializeField]
		private List<GameObjectSerializer> m_serializers;

		[SerializeField]
		private ResourceCollection m_localResources;

		private List<RuntimeDataCollector> m_runtimeObjects;
		private Dictionary<string, GameObjectSerializer> m_lookupTable;

		protected override void Awake()
		{
			base.Awake();
			Initialize();
			// this collector also spawns and keeps the scene's runtime objects
			SaveSystem.Register( this );
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			SaveSystem.Unregister( this );
		}

		private void Start()
		{
			// first frame is used to initialize objects in the scene thus settling their position and rotation
			// see: RuntimeObjectManager
			SaveSystem.RestoreData( this );
		}

		private void Initialize()
		{
			if ( m_serializers == null )
			{
				m_serializers = new List<GameObjectSerializer>();
			}

			if ( m_runtimeObjects == null )
			{
				m_runtimeObjects = new List<RuntimeDataCollector>();
			}

			BuildLookupTable();
		}
		
		private void BuildLookupTable()
		{
			if ( m_lookupTable == null )
			{
				m_lookupTable = new Dictionary<string, GameObjectSerializer>();
			}
			
			m_lookupTable.Clear();
			for ( int i = 0; i < m_serializers.Count; ++i )
			{
				// Dictionary.Add throws on a repeated ID, so every entry in the serialized list
				// needs a distinct ID.
				m_lookupTable.Add( m_serializers[i].ID, m_serializers[i] );
			}
		}
		
		public bool IsRegistered( GameObjectSerializer serializer )
		{
			return m_lookupTable.ContainsKey( serializer.ID );
		}
		
		public GameObjectSerializer GetByID( string serializerID )
		{
			if ( m_lookupTable.ContainsKey( serializerID ) )
			{
				return m_lookupTable[serializerID];
			}
			
			return null;
		}
		
		/// <summary>
		/// Keeps the list and the lookup table in step; a serializer whose ID is already present is
		/// refused and false is returned.
		/// </summary>
		public bool Register( GameObjectSerializer serializer )
		{
			if ( !IsRegistered( serializer ) )
			{
				m_serializers.Add( serializer );
				m_lookupTable.Add( serializer.ID, serializer );
				
				return true;
			}
			
			return false;
		}
		
		public bool Unregister( GameObjectSerializer serializer )
		{
			if ( IsRegistered( serializer ) )
			{
				m_serializers.Remove( serializer );
				m_lookupTable.Remove( serializer.ID );
				
				return true;
			}
			
			return false;
		}
		
		public override void Collect( SaveState saveState, SavePass savePass )
		{
			SceneStorage sceneStorage = new SceneStorage();

			// collect static objects
			foreach ( var serializer in m_serializers )
			{
				GameObjectStorage objData = serializer.Save( savePass );
				// Serializers that return null or empty data are left out, so a later restore
				// simply skips them.
				if ( objData != null && !objData.IsEmpty )
				{
					sceneStorage.StoreGameObject( serializer, objData );
				}
			}
			
			// collect runtime objects
			foreach ( var runtime in m_runtimeObjects )
			{
				// default values
				RuntimeObjectSaveData saveData = new RuntimeObjectSaveData();
				saveData.resourceID = runtime.ResourceID;
				saveData.storage = runtime.Collect( savePass );

				// store them
				if ( saveData != null )
				{
					sceneStorage.StoreRuntimeObject( saveData );
				}
			}

			// A scene with nothing to store writes nothing to the save state.
			if ( !sceneStorage.IsEmpty )
			{
				saveState.SetSceneData( this, sceneStorage );
			}
		}
		
		public override void Restore( SaveState saveState )
		{
			// restore static objects
			SceneStorage sceneStorage = saveState.GetSceneData( this );
			if ( sceneStorage != null )
			{
				foreach ( var serializer in m_serializers ) 
				{
					// The lookup is by the serializer's ID, so a serializer added after the save
					// finds nothing and keeps its scene values.
					GameObjectStorage data = sceneStorage.RetrieveGameObject( serializer );
					if ( data != null )
					{
						serializer.Load( data );
					}
				}

				// restore runtime objects
				for ( int i = 0; i < sceneStorage.RuntimeObjectCount; ++i )
				{
					RuntimeObjectSaveData saveData = sceneStorage.RetrieveRuntimeObject( i );
					// Respawning goes through the same tracking path as new spawns, so restored
					// objects are tracked again for the next save.
					GameObject obj = InstantiateRuntimeObject( saveData.resourceID );
					RuntimeDataCollector runtime = ( obj != null ) ? obj.GetComponent<RuntimeDataCollector>() : null;
					// An object whose prefab is not found, or that has no RuntimeDataCollector,
					// gets no stored data applied.
					if ( runtime != null )
					{
						runtime.Restore( saveData.storage );
					}
				}
				
				// Please do not use this instance anymore. These changes were already applied.
				saveState.DiscardSceneData( this );
			}
		}
		
		public GameObject InstantiateRuntimeObject( GameObject prefab )
		{
			if ( prefab != null )
			{
				// parent the new object to this component
				GameObject obj = GameObject.Instantiate( prefab );
				// Parenting ties the spawned object's lifetime to this object, because destroying
				// a parent destroys its children.
				obj.transform.parent = transform;

				// keep track of this object
				RuntimeDataCollector runtime = obj.GetComponent<RuntimeDataCollector>();
				if ( runtime != null )
				{
					// whenever this object gets destroyed, it won't matter anymore
					runtime.Destroyed += ( RuntimeDataCollector destroyed ) =>
					{
						m_runtimeObjects.Remove( destroyed ); 
					};
					
					m_runtimeObjects.Add( runtime );
				}
				
				return obj;
			}
			
			return null;
		}

		public GameObject InstantiateRuntimeObject( GameObject prefab, Vector3 position, Quaternion rotation )
		{
			GameObject obj = InstantiateRuntimeObject( prefab );
			if ( obj != null )
			{
				obj.transform.position = position;
				obj.transform.rotation = rotation;
			}

			return obj;
		}

		private GameObject InstantiateRuntimeObject( string resourceID )
		{
			// Local resources are searched first and the global ones second. For example, an ID
			// missing locally but present in SaveSystem.GlobalResources is still found. With no
			// local collection only the global one is searched, and the second check avoids
			// searching it twice.
			ResourceCollection resources = ( m_localResources != null ) ? m_localResources : SaveSystem.GlobalResources;
			if ( resources != null )
			{
				GameObject prefab = resources.GetResource<GameObject>( resourceID );
				if ( prefab == null && resources != SaveSystem.GlobalResources && SaveSystem.GlobalResources != null )
				{
					prefab = SaveSystem.GlobalResources.GetResource<GameObject>( resourceID );
				}
				if ( prefab != null )
				{
					return InstantiateRuntimeObject( prefab );
				}
			}
			
			return null;
		}
	}
	
	[ProtoBuf.ProtoContract]
	[System.Serializable]
	public class SceneStorage
	{
		/// <summary>
		/// Protobuf field numbers set the stored layout, so changing 1 or 2 would stop earlier save
		/// files from reading back into these fields.
		/// </summary>
		[ProtoBuf.ProtoMember( 1 )]
		private Dictionary<string, GameObjectStorage> m_storage;
		
		[ProtoBuf.ProtoMember( 2 )]
		private List<RuntimeObjectSaveData> m_runtimeObjects;
		
		public SceneStorage()
		{
			m_storage = new Dictionary<string, GameObjectStorage>();
			m_runtimeObjects = new List<RuntimeObjectSaveData>();
		}
		
		public bool IsEmpty
		{
			get
			{
				return ( m_storage.Count == 0 && m_runtimeObjects.Count == 0 );
			}
		}
		
		public int RuntimeObjectCount
		{
			get
			{
				return m_runtimeObjects.Count;
			}
		}

		public void StoreGameObject( GameObjectSerializer serializer, GameObjectStorage saveData )
		{
			// A second object stored under the same ID replaces the first.
			if ( !m_storage.ContainsKey( serializer.ID ) )
			{
				m_storage.Add( serializer.ID, saveData );
			}
			else
			{
				m_storage[serializer.ID] = saveData;
			}
		}

		public GameObjectStorage RetrieveGameObject( GameObjectSerializer serializer )
		{
			GameObjectStorage savedData;
			if ( m_storage.TryGetValue( serializer.ID, out savedData ) )
			{
				return savedData;
			}

			return null;

		}

		public void StoreRuntimeObject( RuntimeObjectSaveData saveData )
		{
			m_runtimeObjects.Add( saveData );
		}
		
		public RuntimeObjectSaveData RetrieveRuntimeObject( int index )
		{
			// An index outside the list gives null instead of throwing.
			if ( index >= 0 && index < m_runtimeObjects.Count )
			{
				return m_runtimeObjects[index];
			}
			
			return null;
		}
	}
}
