// Stand-in for the game's own types (Il2CppScheduleOne.*): singletons, the map and its regions,
// players, NPCs with health, movement, combat and inventory, police, the cartel, load and save,
// properties, notifications, the HUD and the phone's map. They hold plain state; the example sets
// up the town in them and plays the game's part (shots, clock, loading).
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.AvatarFramework.Equipping;
using Il2CppScheduleOne.ItemFramework;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.UI;
using List = Il2CppSystem.Collections.Generic;

namespace Il2CppScheduleOne
{
    public static class Registry
    {
        static readonly Dictionary<string, ItemDefinition> Items = new(StringComparer.OrdinalIgnoreCase);
        public static void Register(ItemDefinition d) => Items[d.ID] = d;
        public static ItemDefinition GetItem(string id) => id != null && Items.TryGetValue(id, out var d) ? d : null;
    }

    /// <summary>The player's key bindings.</summary>
    public static class GameInput { public static KeyCode InteractKey { get; set; } = KeyCode.E; }
}

namespace Il2CppScheduleOne.DevUtilities
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance { get; protected set; }
        public override void Awake() => Instance = (T)this;
    }
    public class NetworkSingleton<T> : MonoBehaviour where T : NetworkSingleton<T>
    {
        public static T Instance { get; protected set; }
        public override void Awake() => Instance = (T)this;
    }
    public class PlayerSingleton<T> : MonoBehaviour where T : PlayerSingleton<T>
    {
        public static T Instance { get; protected set; }
        public override void Awake() => Instance = (T)this;
    }
}

namespace Il2CppScheduleOne.ItemFramework
{
    public class ItemDefinition
    {
        public string ID, Name;
        public Sprite Icon;
        public ItemInstance GetDefaultInstance(int quantity) => new() { Definition = this, ID = ID, Quantity = quantity };
    }

    public class ItemInstance : Il2CppObjectBase
    {
        public ItemDefinition Definition;
        public string ID;
        public int Quantity = 1;
    }

    public class ItemSlot
    {
        public ItemInstance ItemInstance;
        public void ClearStoredInstance(bool network) => ItemInstance = null;
    }
}

namespace Il2CppScheduleOne.Product
{
    public class ProductItemInstance : ItemInstance { public int Amount = 1; }
}

namespace Il2CppScheduleOne.Map
{
    public enum EMapRegion { Downtown, Northtown, Westside, Docks, Suburbia, NewHampshire, Outskirts }

    public class MapRegionData
    {
        public EMapRegion Region;
        public string Name;
        public Il2CppReferenceArray<Economy.DeliveryLocation> RegionDeliveryLocations;
    }

    public class Map : DevUtilities.Singleton<Map> { public Il2CppReferenceArray<MapRegionData> Regions; }
}

namespace Il2CppScheduleOne.Economy
{
    public class DeliveryLocation : MonoBehaviour
    {
        public string LocationName;
        public Transform CustomerStandPoint;
    }

    public class DeadDrop : MonoBehaviour { }

    public class Customer : MonoBehaviour
    {
        /// <summary>Items this customer has been handed, all told.</summary>
        public int Received;

        // Kept out of line, as the game's own method is, so a patch on it holds.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ProcessHandover(List.List<ItemInstance> items, bool handoverByPlayer)
        {
            for (int i = 0; items != null && i < items.Count; i++) Received += items[i].Quantity;
        }
    }
}

namespace Il2CppScheduleOne.AvatarFramework
{
    public class Avatar : MonoBehaviour { public Equipping.AvatarEquippable CurrentEquippable; }
}

namespace Il2CppScheduleOne.AvatarFramework.Equipping
{
    public class AvatarEquippable : Il2CppObjectBase { public string AssetPath; }

    public class AvatarRangedWeapon : AvatarEquippable
    {
        public float AimTime_Min = 0.3f, AimTime_Max = 0.6f, HitChance_MinRange = 0.8f, HitChance_MaxRange = 0.4f, Damage = 50f;
        public bool CanShootWhileMoving, RepositionAfterHit;
        public int MaxMovingShotsBeforeReposition = 1, MaxStationaryShotsBeforeReposition = 5;
    }
}

namespace Il2CppScheduleOne.Combat
{
    public class CombatBehaviour : MonoBehaviour
    {
        public bool Active, Enabled;
        public float GiveUpRange = 25f, DefaultSearchTime = 10f;
        public int GiveUpAfterSuccessfulHits = 10;
        public GameObject Target;

        /// <summary>Equips the weapon at that path on this NPC's avatar.</summary>
        public void SetWeapon(string path)
        {
            var av = GetComponent<AvatarFramework.Avatar>();
            if (av != null) av.CurrentEquippable = new AvatarRangedWeapon { AssetPath = path };
        }
        public void SetTarget(GameObject target) { Target = target; Active = Enabled = target != null; }
        public void SetTargetAndEnable_Server(Il2CppFishNet.Object.NetworkObject target) => SetTarget(target.gameObject);
        public void Disable() { Active = Enabled = false; Target = null; }
    }
}

namespace Il2CppScheduleOne.NPCs.Behaviour
{
    public class NPCBehaviour : MonoBehaviour { public Combat.CombatBehaviour CombatBehaviour; }
}

namespace Il2CppScheduleOne.NPCs
{
    public class NPCHealth : MonoBehaviour
    {
        public float Health = 100f, MaxHealth = 100f;
        public bool IsDead, IsKnockedOut;
        public void TakeDamage(float damage)
        {
            Health = Math.Max(0f, Health - damage);
            if (Health <= 0f) IsKnockedOut = true;
        }
        public void RestoreHealth() => Health = MaxHealth;
        public void Revive() { IsDead = IsKnockedOut = false; Health = MaxHealth; }
    }

    public class NPCMovement : MonoBehaviour
    {
        public NavMeshAgent _agent;
        public bool _hasDestination;
        private CapsuleCollider capsuleCollider;

        public override void Awake()
        {
            _agent = gameObject.AddComponent<NavMeshAgent>();
            capsuleCollider = gameObject.AddComponent<CapsuleCollider>();
        }
        public void Warp(Vector3 p) { transform.position = p; _hasDestination = false; }
        public void SetDestination(Vector3 p) { _agent.destination = p; _hasDestination = true; }
        public void Stop() => _hasDestination = false;
    }

    public class NPCInventory : MonoBehaviour
    {
        public List.List<ItemSlot> ItemSlots = new();
        public override void Awake() { for (int i = 0; i < 5; i++) ItemSlots.Add(new ItemSlot()); }
        ItemSlot Free() { foreach (var s in ItemSlots) if (s.ItemInstance == null) return s; return null; }
        public bool CanItemFit(ItemInstance item) => Free() != null;
        public void InsertItem(ItemInstance item, bool network) { var s = Free(); if (s != null) s.ItemInstance = item; }
        public void AddRandomCashInstance() => InsertItem(new ItemInstance { ID = "cash", Quantity = UnityEngine.Random.Range(50, 500) }, true);
    }

    public static class NPCManager { public static List.List<NPC> NPCRegistry { get; } = new(); }

    public class NPC : MonoBehaviour
    {
        public string ID;
        public bool isVisible = true, isInBuilding, IsInVehicle;
        public NPCHealth Health;
        public Behaviour.NPCBehaviour Behaviour;
        public AvatarFramework.Avatar Avatar;
        public NPCMovement Movement;
        public NPCInventory Inventory;

        public override void Awake()
        {
            Health = gameObject.AddComponent<NPCHealth>();
            Behaviour = gameObject.AddComponent<Behaviour.NPCBehaviour>();
            Behaviour.CombatBehaviour = gameObject.AddComponent<Combat.CombatBehaviour>();
            Avatar = gameObject.AddComponent<AvatarFramework.Avatar>();
            Movement = gameObject.AddComponent<NPCMovement>();
            Inventory = gameObject.AddComponent<NPCInventory>();
            gameObject.AddComponent<Rigidbody>();
            gameObject.AddComponent<Il2CppFishNet.Object.NetworkObject>();
            NPCManager.NPCRegistry.Add(this);
        }
        public void SetVisible(bool visible, bool network) => isVisible = visible;
    }
}

namespace Il2CppScheduleOne.Police.Behaviours
{
    public class PursuitBehaviour : MonoBehaviour { public bool Active; }
}

namespace Il2CppScheduleOne.Police
{
    public class PoliceOfficer : NPCs.NPC
    {
        public static List.List<PoliceOfficer> Officers { get; } = new();
        public Behaviours.PursuitBehaviour PursuitBehaviour;
        public override void Awake()
        {
            base.Awake();
            PursuitBehaviour = gameObject.AddComponent<Behaviours.PursuitBehaviour>();
            Officers.Add(this);
        }
    }
}

namespace Il2CppScheduleOne.PlayerScripts
{
    public class PlayerHealth : MonoBehaviour { public bool IsAlive = true; }

    public class Player : MonoBehaviour
    {
        public static Player Local { get; set; }
        public static List.List<Player> PlayerList { get; } = new();
        public string PlayerName;
        public PlayerHealth Health;
        public bool IsArrested;
        public Property.Property CurrentProperty;
        public override void Awake()
        {
            Health = gameObject.AddComponent<PlayerHealth>();
            PlayerList.Add(this);
        }
    }

    public class PlayerMovement : DevUtilities.PlayerSingleton<PlayerMovement>
    {
        public void Teleport(Vector3 position, bool network) => transform.position = position;
    }

    public class PlayerCamera : DevUtilities.PlayerSingleton<PlayerCamera> { public Camera Camera; }
}

namespace Il2CppScheduleOne.Cartel
{
    public enum ECartelStatus { Unknown, Truced, Hostile, Defeated }
    public class Cartel : DevUtilities.NetworkSingleton<Cartel> { public ECartelStatus Status; }
}

namespace Il2CppScheduleOne.Interaction
{
    public class InteractableObject : MonoBehaviour { }
    public class InteractionManager : DevUtilities.Singleton<InteractionManager>
    {
        public InteractableObject HoveredValidInteractableObject, HoveredInteractableObject;
    }
}

namespace Il2CppScheduleOne.Persistence
{
    public class LoadManager : DevUtilities.Singleton<LoadManager>
    {
        public bool IsLoading, IsGameLoaded;
        public string LoadedGameFolderPath;
        public UnityEvent onLoadComplete = new(), onPreSceneChange = new();

        /// <summary>Starts loading the save in that folder; the scene comes next.</summary>
        public void BeginLoad(string folder)
        {
            if (IsGameLoaded) ExitToMenu();
            onPreSceneChange.Invoke();
            IsLoading = true;
            LoadedGameFolderPath = folder;
        }
        /// <summary>The scene is up and the save is read.</summary>
        public void CompleteLoad() { IsLoading = false; IsGameLoaded = true; onLoadComplete.Invoke(); }
        public void ExitToMenu() { onPreSceneChange.Invoke(); IsGameLoaded = false; LoadedGameFolderPath = null; }
    }

    public class SaveManager : DevUtilities.Singleton<SaveManager>
    {
        public UnityEvent onSaveStart = new(), onSaveComplete = new();
        /// <summary>
        /// This stub's Save writes nothing to disk: it only fires onSaveStart and then
        /// onSaveComplete straight away. The game's SaveManager writes the save.
        /// </summary>
        public void Save() { onSaveStart.Invoke(); onSaveComplete.Invoke(); }
    }
}
namespace Il2CppScheduleOne.Persistence.Datas { public class SaveData { } }
namespace Il2CppScheduleOne.Persistence.Loaders { public class Loader { } }

namespace Il2CppScheduleOne.Property
{
    public class Property : MonoBehaviour
    {
        public static List.List<Property> Properties { get; } = new();
        public Transform SpawnPoint;
        public override void Awake() => Properties.Add(this);
    }
}

namespace Il2CppScheduleOne.UI
{
    public class NotificationsManager : DevUtilities.Singleton<NotificationsManager>
    {
        public sealed class Note { public string Title, Subtitle; public Sprite Icon; }
        public readonly List<Note> Sent = new();
        /// <summary>
        /// This stub only adds the title, subtitle and icon to Sent. It ignores duration and
        /// playSound and shows nothing on screen, whereas the game's manager displays the
        /// notification.
        /// </summary>
        public void SendNotification(string title, string subtitle, Sprite icon, float duration = 5f, bool playSound = true) =>
            Sent.Add(new Note { Title = title, Subtitle = subtitle, Icon = icon });
    }

    /// <summary>The game's HUD: a feed of lines at the top left, and labels in the game's font.</summary>
    public class HUD : DevUtilities.Singleton<HUD>
    {
        public RectTransform TopLeftFeed;
        public override void Awake()
        {
            base.Awake();
            var feed = new GameObject("TopLeftFeed");
            feed.transform.SetParent(transform, false);
            TopLeftFeed = feed.AddComponent<RectTransform>();
            var cash = new GameObject("CashLabel");
            cash.transform.SetParent(transform, false);
            cash.AddComponent<Text>().font = new Font { name = "GameFont" };
        }
    }
}
namespace Il2CppScheduleOne.UI.Phone { public class App : MonoBehaviour { } }
namespace Il2CppScheduleOne.UI.Phone.Messages { public class MessagesApp : MonoBehaviour { } }

namespace Il2CppScheduleOne.UI.Phone.Map
{
    public class MapApp : MonoBehaviour
    {
        public RectTransform ContentRect, PoIContainer;
        public Image BackgroundImage;
        public Sprite MainMapSprite;
        public override void Awake()
        {
            ContentRect = new GameObject("Content").AddComponent<RectTransform>();
            ContentRect.SetParent(transform, false);
            ContentRect.sizeDelta = new Vector2(2048, 2048);
            BackgroundImage = new GameObject("Background").AddComponent<Image>();
            BackgroundImage.transform.SetParent(ContentRect, false);
            PoIContainer = new GameObject("PoIContainer").AddComponent<RectTransform>();
            PoIContainer.SetParent(ContentRect, false);
        }
    }

    /// <summary>World x/z to map picture units: scaled, then offset.</summary>
    public class MapPositionUtility : DevUtilities.Singleton<MapPositionUtility>
    {
        public float Scale = 1f;
        public Vector2 Offset;
        public Vector2 GetMapPosition(Vector3 world) => new Vector2(world.x, world.z) * Scale + Offset;
    }
}

namespace Il2CppScheduleOne.Money { public class MoneyManager : DevUtilities.NetworkSingleton<MoneyManager> { } }
namespace Il2CppScheduleOne.Vehicles { public class LandVehicle : MonoBehaviour { } }
namespace Il2CppScheduleOne.Vehicles.Modification { public class VehicleColor : MonoBehaviour { } }
namespace Il2CppScheduleOne.Quests { public class Quest : MonoBehaviour { } }
namespace Il2CppScheduleOne.Quests.Flows { public class QuestFlow { } }
namespace Il2CppScheduleOne.EntityFramework { public class BuildableItem : MonoBehaviour { } }
namespace Il2CppScheduleOne.NPCs.Relation { public class NPCRelationData { } }
namespace Il2CppScheduleOne.Audio { public class AudioSourceController : MonoBehaviour { } }
namespace Il2CppScheduleOne.Building { public class BuildManager : MonoBehaviour { } }
