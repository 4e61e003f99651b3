/*
 * Sets up a bow-wielding test character: it equips a weapon and a quiver chosen by serialized item
 * IDs, placing their models on named weapon sockets. Equipping waits for a
 * RuntimeAvatarGenerator's CharacterCreated event when that component exists, and otherwise
 * happens in Awake. The public On… methods drive one arrow at a time through m_projectileInstance:
 * it is spawned into the secondary hand socket, shown or hidden, cancelled or fired. Firing
 * detaches the arrow after the frame ends and sets this Character as its attacker. Update mirrors
 * the held arrow and the m_attack flag into animator bools every frame.
 */
using UnityEngine;
using System.Collections;
using Beldavik.Customization;

namespace Beldavik.Tests {
    public class BowIKDummy : MonoBehaviour {
        [UnityEngine.SerializeField]
        private int m_weaponItemID;
        [UnityEngine.SerializeField]
        private int m_quiverItemID;
        [UnityEngine.SerializeField]
        private bool m_attack;

        private Animator m_animator;
        /// <summary>
        /// Copied from the avatar's AvatarPrefabSettings. It stays null unless OnUMAAvatarCreated
        /// runs, and while it is null every FindWeaponSocket lookup returns null.
        /// </summary>
        private Transform[] m_weaponSockets;
        /// <summary>
        /// Created from the quiver's projectile prefab in EquipQuiver; each arrow is spawned from
        /// it.
        /// </summary>
        private CombatProjectile m_arrowProjectile;
        /// <summary>
        /// The arrow currently held. While it is non-null, Update reports HasArrowInHand as true
        /// and OnInstantiateProjectile will not spawn a second arrow.
        /// </summary>
        private PooledProjectile m_projectileInstance;

        private EquipableItem m_weapon;
        private EquipableItem m_quiver;

        private Character m_character;
        /// <summary>
        /// BowIK found on the root of the instantiated weapon model. It is null when no model
        /// loaded or the model has no BowIK.
        /// </summary>
        private BowIK m_bowIK;

        private void Awake() {
            RuntimeAvatarGenerator runtimeAvatarGenerator = GetComponent<RuntimeAvatarGenerator>();
            // With a generator, equipping waits for CharacterCreated, because the sockets are read
            // from the generated avatar; each CharacterUpdated only re-fetches the Animator.
            if(runtimeAvatarGenerator != null) {
                runtimeAvatarGenerator.CharacterCreated += OnUMAAvatarCreated;
                runtimeAvatarGenerator.CharacterUpdated += delegate {
                    m_animator = GetComponentInChildren<Animator>();
                };
            } else {
                // Without a generator, equipping runs at once with m_weaponSockets still null, so
                // the models are instantiated but left unparented.
                OnLoadEquipment();
            }
            m_character = GetComponent<Character>();
        }

        private void OnUMAAvatarCreated() {
            AvatarPrefabSettings avatarPrefab = GetComponentInChildren<AvatarPrefabSettings>();
            m_animator = GetComponentInChildren<Animator>();
            m_weaponSockets = avatarPrefab.weaponSockets;
            OnLoadEquipment();
        }

        private void OnLoadEquipment() {
            EquipWeapon();
            EquipQuiver();
        }

        private void Update() {
            if(m_animator != null) {
                // Becomes false as soon as the held arrow is fired or cancelled, because both
                // clear m_projectileInstance.
                m_animator.SetBool("HasArrowInHand", m_projectileInstance != null);
                m_animator.SetBool("IsAttacking", m_attack);
            }
        }

        public void OnInstantiateProjectile() {
            // Only bows spawn arrows, and only if the quiver produced a projectile source; a call
            // made while an arrow is already held does nothing.
            if(m_weapon.type == EquipableType.Bow && m_arrowProjectile != null) {
                if(m_projectileInstance == null) {
                    Transform handSocket = FindWeaponSocket(m_weapon.secondaryHandSocket.name);
                    m_projectileInstance = m_arrowProjectile.Spawn();
                    // worldPositionStays is false, so the offsets below are applied in the
                    // secondary hand socket's local space.
                    m_projectileInstance.transform.SetParent(handSocket, false);
                    m_projectileInstance.transform.localPosition = m_weapon.secondaryHandSocket.positionOffset;
                    m_projectileInstance.transform.localRotation = Quaternion.Euler(m_weapon.secondaryHandSocket.rotationOffset);
                }
            }
        }

        public void OnFireProjectile() {
            // Firing runs in a coroutine so the arrow can be released after the current frame
            // ends.
            StartCoroutine(OnFireProjectileInternal());
        }

        public void OnCancelProjectile() {
            if(m_projectileInstance != null) {
                // The arrow is expired and the reference dropped, so the next
                // OnInstantiateProjectile spawns a new one.
                m_projectileInstance.Expire();
                m_projectileInstance = null;
            }
        }

        public void OnHideProjectile() {
            if(m_projectileInstance != null) {
                // Hiding keeps the reference, so HasArrowInHand stays true and OnShowProjectile
                // can reveal the same arrow again.
                m_projectileInstance.gameObject.SetActive(false);
            }
        }

        public void OnShowProjectile() {
            if(m_projectileInstance != null) {
                m_projectileInstance.gameObject.SetActive(true);
            }
        }

        public void OnDrawBowStringBegin() {
            // Unity's implicit bool check is false both when no BowIK was found and when its
            // object has been destroyed.
            if(m_bowIK) {
                m_bowIK.Draw();
            }
        }

        public void OnDrawBowStringEnd() {
            if(m_bowIK) {
                m_bowIK.Release();
            }
        }

        private IEnumerator OnFireProjectileInternal() {
            // Until the frame has finished, the arrow remains parented and follows the hand
            // socket.
            yield return new WaitForEndOfFrame();
            if(m_weapon.type == EquipableType.Bow && m_projectileInstance != null) {
                // Assigning parent keeps the world transform, so the arrow starts from where the
                // hand held it.
                m_projectileInstance.transform.parent = null;
                yield return null; //Wait until the projectile has resetted all it's properties
                //Assign the attacker to the projectile/projectile controller
                IAttackStatus attackStatus = m_projectileInstance.GetComponent<IAttackStatus>();
                if(attackStatus != null) {
                    attackStatus.SetAttacker(m_character);
                }
                IProjectileController arrowController = m_projectileInstance.GetComponent<IProjectileController>();
                if(arrowController != null) {
                    arrowController.SetAttacker(m_character);
                }
                m_projectileInstance.OnFired();
                // Clearing the reference allows the next spawn and turns HasArrowInHand off.
                m_projectileInstance = null;
            }
        }

        private void EquipWeapon() {
            m_weapon = ItemDatabase.GetEquipable(m_weaponItemID);
            // Only bows and rifles get a model. Any other type, or an unknown ID, skips the model,
            // but m_weapon keeps whatever the lookup returned.
            if(m_weapon == null || (m_weapon.type != EquipableType.Bow && m_weapon.type != EquipableType.Rifle)) { return; }
            GameObject modelPrefab = LoadItemModel(m_weapon);
            if(modelPrefab != null) {
                Transform modelInstance = Instantiate<GameObject>(modelPrefab).transform;
                if(m_weapon != null && modelInstance != null) {
                    Transform handSocket = FindWeaponSocket(m_weapon.primaryHandSocket.name);
                    if(handSocket != null) {
                        // SetParent keeps world position here, so the local position and rotation
                        // are then set explicitly to apply the socket offsets.
                        modelInstance.SetParent(handSocket);
                        modelInstance.localPosition = m_weapon.primaryHandSocket.positionOffset;
                        modelInstance.localEulerAngles = m_weapon.primaryHandSocket.rotationOffset;
                    }

                    m_bowIK = modelInstance.GetComponent<BowIK>();
                    if(m_bowIK != null) {
                        Transform second = FindWeaponSocket(m_weapon.secondaryHandSocket.name);
                        // The IK goal is the secondary hand socket, together with that socket's
                        // position and rotation offsets.
                        m_bowIK.SetIKGoal(second, m_weapon.secondaryHandSocket.positionOffset, Quaternion.Euler(m_weapon.secondaryHandSocket.rotationOffset));
                    }
                }
            }
        }

        private void EquipQuiver() {
            m_quiver = ItemDatabase.GetEquipable(m_quiverItemID);
            // The item must be a Quiver; otherwise m_arrowProjectile is not set and
            // OnInstantiateProjectile spawns nothing.
            if(m_quiver == null || m_quiver.type != EquipableType.Quiver) { return; }
            GameObject modelPrefab = LoadItemModel(m_quiver);
            Transform modelInstance = null;
            if(modelPrefab != null) {
                modelInstance = Instantiate<GameObject>(modelPrefab).transform;
            }
            if(modelInstance != null) {
                Transform holsterSocket = FindWeaponSocket(m_quiver.primaryHolsterSocket.name);
                if(holsterSocket != null) {
                    modelInstance.SetParent(holsterSocket);
                    modelInstance.localPosition = m_quiver.primaryHolsterSocket.positionOffset;
                    modelInstance.localEulerAngles = m_quiver.primaryHolsterSocket.rotationOffset;
                }
            }
            // The projectile source is created whether or not the quiver model loaded or was
            // parented.
            m_arrowProjectile = CombatUtils.InstantiateProjectile(LoadItemProjectilePrefab(m_quiver));
        }

        private GameObject LoadItemModel(EquipableItem item) {
            // An empty path returns null with a warning. A path that Resources.Load cannot resolve
            // logs an error and also returns null.
            if(!string.IsNullOrEmpty(item.weaponModelPath)) {
                GameObject modelPrefab = Resources.Load<GameObject>(item.weaponModelPath);
                if(modelPrefab == null) {
                    Debug.LogError("Failed to load model for item " + item.name);
                }
                return modelPrefab;
            } else {
                Debug.LogWarning("You did not assign a model path for the item " + item.name);
                return null;
            }
        }

        private GameObject LoadItemProjectilePrefab(EquipableItem item) {
            if(!string.IsNullOrEmpty(item.projectilePrefabPath)) {
                GameObject attackPrefab = Resources.Load<GameObject>(item.projectilePrefabPath);
                if(attackPrefab == null) {
                    Debug.LogError("Failed to load attack prefab for item " + item.name);
                }
                return attackPrefab;
            } else if(item.type != EquipableType.Melee && item.type != EquipableType.Bow) {
                Debug.LogWarning("You did not assign an attack prefab path for item " + item.name);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Linear search by exact GameObject name that returns the first match. It returns null
        /// when the sockets were never assigned or no name matches.
        /// </summary>
        private Transform FindWeaponSocket(string name) {
            if(m_weaponSockets == null) {
                return null;
            }
            foreach(Transform socket in m_weaponSockets) {
                if(socket.name == name) {
                    return socket;
                }
            }
            return null;
        }
    }
}
