// Stand-in for the game's blocks, world and players, which can't run here: only the members that
// the mod and its host call, and SetBlockRPC, which places a block as the game does.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Platform;
using UnityEngine;

public struct Vector3i
{
    public int x, y, z;

    public Vector3i(int _x, int _y, int _z)
    {
        this.x = _x;
        this.y = _y;
        this.z = _z;
    }

    public override string ToString()
    {
        return string.Format("{0}, {1}, {2}", this.x, this.y, this.z);
    }
}

public struct BlockValue
{
    public Block Block;

    public BlockValue(Block _block)
    {
        this.Block = _block;
    }
}

public struct BlockActivationCommand
{
    public string text;

    public string icon;

    public bool enabled;

    public BlockActivationCommand(string _text, string _icon, bool _enabled)
    {
        this.text = _text;
        this.icon = _icon;
        this.enabled = _enabled;
    }
}

public class Block
{
    public string blockName;

    public DynamicProperties Properties = new DynamicProperties();

    public bool HasTileEntity;

    /// <summary>
    /// The "TintColor" property, "r,g,b" from 0 to 255.
    /// </summary>
    public Color tintColor
    {
        get
        {
            float[] rgb = this.Properties.GetString("TintColor").Split(',').Select(v => float.Parse(v) / 255f).ToArray();
            return new Color(rgb[0], rgb[1], rgb[2]);
        }
    }

    /// <summary>
    /// Creates each block of the blocks.xml file whose Class names a class "Block" + Class of the mod,
    /// with its properties, as the game does when it loads a mod.
    /// </summary>
    public static List<Block> LoadBlocks(string _path, Assembly _mod)
    {
        List<Block> blocks = new List<Block>();
        foreach (XElement element in XDocument.Load(_path).Descendants("block"))
        {
            XElement[] properties = element.Elements("property").ToArray();
            string className = properties.Where(p => (string)p.Attribute("name") == "Class").Select(p => (string)p.Attribute("value")).FirstOrDefault();
            System.Type type = _mod.GetType("Block" + className);
            if (className != null && type != null)
            {
                Block block = (Block)System.Activator.CreateInstance(type);
                block.blockName = (string)element.Attribute("name");
                foreach (XElement property in properties)
                {
                    block.Properties.Values[(string)property.Attribute("name")] = (string)property.Attribute("value");
                }
                blocks.Add(block);
            }
        }
        return blocks;
    }

    /// <summary>
    /// How far a player reaches to use a block, squared: 4 metres.
    /// </summary>
    public float GetActivationDistanceSq()
    {
        return 16f;
    }

    public virtual void OnBlockEntityTransformBeforeActivated(WorldBase _world, Vector3i _blockPos, BlockValue _blockValue, BlockEntityData _ebcd)
    {
    }

    public virtual string GetActivationText(WorldBase _world, BlockValue _blockValue, int _clrIdx, Vector3i _blockPos, EntityAlive _entityFocusing)
    {
        return "";
    }

    public virtual bool OnBlockActivated(string _commandName, WorldBase _world, int _clrIdx, Vector3i _blockPos, BlockValue _blockValue, EntityPlayerLocal _player)
    {
        return false;
    }

    public virtual BlockActivationCommand[] GetBlockActivationCommands(WorldBase _world, BlockValue _blockValue, int _clrIdx, Vector3i _blockPos, EntityAlive _entityFocusing)
    {
        return new BlockActivationCommand[0];
    }
}

public class BlockSecureLoot : Block
{
    /// <summary>
    /// Locks and unlocks the container; "keypad" opens the game's password window, which is only
    /// logged here.
    /// </summary>
    public override bool OnBlockActivated(string _commandName, WorldBase _world, int _clrIdx, Vector3i _blockPos, BlockValue _blockValue, EntityPlayerLocal _player)
    {
        TileEntitySecureLootContainer tileEntity = _world.GetTileEntity(_clrIdx, _blockPos) as TileEntitySecureLootContainer;
        switch (_commandName)
        {
            case "lock":
            case "unlock":
                tileEntity.SetLocked(_commandName == "lock");
                return true;
            case "keypad":
                Log.Out("Password window opened for the container at " + _blockPos);
                return true;
        }
        return false;
    }
}

public class BlockEntityData
{
    public Transform transform;
}

public class Chunk
{
    public readonly Dictionary<Vector3i, BlockEntityData> blockEntities = new Dictionary<Vector3i, BlockEntityData>();

    public BlockEntityData GetBlockEntity(Vector3i _blockPos)
    {
        BlockEntityData data;
        return this.blockEntities.TryGetValue(_blockPos, out data) ? data : null;
    }
}

public class TileEntity
{
    public Chunk chunk;

    public Vector3i worldPos;

    public Vector3i ToWorldPos()
    {
        return this.worldPos;
    }

    public void SetModified()
    {
        this.NotifyListeners();
    }

    /// <summary>
    /// In the game this tells the windows open on the container; nothing listens here.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void NotifyListeners()
    {
    }
}

public class TileEntitySecureLootContainer : TileEntity
{
    private bool locked;

    public ItemStack[] items;

    public BlockValue blockValue;

    public PlatformUserIdentifierAbs owner;

    public string password = "";

    public List<PlatformUserIdentifierAbs> allowedUsers = new List<PlatformUserIdentifierAbs>();

    public PlatformUserIdentifierAbs GetOwner()
    {
        return this.owner;
    }

    public bool LocalPlayerIsOwner()
    {
        return this.owner == PlatformManager.InternalLocalUserIdentifier;
    }

    /// <summary>
    /// Puts that very stack into the first empty slot; false when no slot is empty.
    /// </summary>
    public bool AddItem(ItemStack _itemStack)
    {
        int free = System.Array.FindIndex(this.items, s => s.IsEmpty());
        if (free < 0)
        {
            return false;
        }
        this.items[free] = _itemStack;
        return true;
    }

    public void RemoveItem(ItemValue _itemValue)
    {
        int index = System.Array.FindIndex(this.items, s => !s.IsEmpty() && s.itemValue.ItemClass == _itemValue.ItemClass);
        if (index >= 0)
        {
            this.items[index] = new ItemStack();
        }
    }

    public bool IsEmpty()
    {
        return this.items.All(s => s.IsEmpty());
    }

    public bool IsLocked()
    {
        return this.locked;
    }

    public void SetLocked(bool _locked)
    {
        this.locked = _locked;
    }

    public bool HasPassword()
    {
        return this.password != "";
    }

    public bool IsUserAllowed(PlatformUserIdentifierAbs _user)
    {
        return _user == this.owner || this.allowedUsers.Contains(_user);
    }
}

public class PersistentPlayerData
{
    public HashSet<PlatformUserIdentifierAbs> ACL = new HashSet<PlatformUserIdentifierAbs>();
}

public class PersistentPlayerList
{
    public readonly Dictionary<PlatformUserIdentifierAbs, PersistentPlayerData> Players = new Dictionary<PlatformUserIdentifierAbs, PersistentPlayerData>();

    public PersistentPlayerData GetPlayerData(PlatformUserIdentifierAbs _user)
    {
        PersistentPlayerData data;
        return _user != null && this.Players.TryGetValue(_user, out data) ? data : null;
    }
}

public class GameManager
{
    public static GameManager Instance = new GameManager();

    public World World;

    public PersistentPlayerList persistentPlayers = new PersistentPlayerList();

    public GameManager()
    {
        this.World = new World();
    }

    public PersistentPlayerList GetPersistentPlayerList()
    {
        return this.persistentPlayers;
    }
}

public class WorldBase
{
    protected readonly Dictionary<Vector3i, TileEntity> tileEntities = new Dictionary<Vector3i, TileEntity>();

    public TileEntity GetTileEntity(Vector3i _blockPos)
    {
        TileEntity tileEntity;
        return this.tileEntities.TryGetValue(_blockPos, out tileEntity) ? tileEntity : null;
    }

    /// <summary>
    /// _clrIdx is ignored because one table holds every tile entity; the game looks in the chunk
    /// cluster of that index.
    /// </summary>
    public TileEntity GetTileEntity(int _clrIdx, Vector3i _blockPos)
    {
        return this.GetTileEntity(_blockPos);
    }

    public GameManager GetGameManager()
    {
        return GameManager.Instance;
    }
}

public class World : WorldBase
{
    public readonly Chunk chunk = new Chunk();

    public EntityPlayerLocal primaryPlayer;

    public EntityPlayerLocal GetPrimaryPlayer()
    {
        return this.primaryPlayer;
    }

    /// <summary>
    /// Places a block as the game does: a block with a tile entity gets a secure loot container of
    /// 8 slots owned by the local user; the block's "Model" asset becomes the block entity's
    /// transform; then the block is told that its transform is there.
    /// </summary>
    public void SetBlockRPC(Vector3i _blockPos, BlockValue _blockValue)
    {
        if (_blockValue.Block.HasTileEntity)
        {
            this.tileEntities[_blockPos] = new TileEntitySecureLootContainer
            {
                chunk = this.chunk,
                worldPos = _blockPos,
                blockValue = _blockValue,
                items = ItemStack.CreateArray(8),
                owner = PlatformManager.InternalLocalUserIdentifier
            };
        }
        BlockEntityData data = new BlockEntityData();
        data.transform = UnityEngine.Object.Instantiate(DataLoader.LoadAsset<GameObject>(_blockValue.Block.Properties.GetString("Model"), false)).transform;
        this.chunk.blockEntities[_blockPos] = data;
        _blockValue.Block.OnBlockEntityTransformBeforeActivated(this, _blockPos, _blockValue, data);
    }
}

public class EntityAlive
{
    public Equipment equipment = new Equipment();

    public Inventory inventory = new Inventory();

    public ItemStack[] bag = ItemStack.CreateArray(45);
}

public struct HitInfoDetails
{
    public float distanceSq;
}

public class WorldRayHitInfo
{
    public bool bHitValid;

    public Collider hitCollider;

    public HitInfoDetails hit;
}

public class XUi
{
    public XUiM_PlayerEquipment PlayerEquipment;

    public XUiM_PlayerInventory PlayerInventory;
}

public class LocalPlayerUI
{
    public XUi xui = new XUi();
}

public class EntityPlayerLocal : EntityAlive
{
    public World world;

    public WorldRayHitInfo HitInfo = new WorldRayHitInfo();

    public PlayerActionsLocal playerInput = new PlayerActionsLocal();

    public LocalPlayerUI playerUI = new LocalPlayerUI();

    public EntityPlayerLocal(World _world)
    {
        this.world = _world;
        this.playerUI.xui.PlayerEquipment = new XUiM_PlayerEquipment(this);
        this.playerUI.xui.PlayerInventory = new XUiM_PlayerInventory(this);
    }

    public LocalPlayerUI PlayerUI
    {
        get { return this.playerUI; }
    }

    /// <summary>
    /// Plays a sound in the game; there is no sound here.
    /// </summary>
    public void PlayOneShot(string _sound)
    {
    }
}
