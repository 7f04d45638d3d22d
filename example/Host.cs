using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Platform;
using UnityEngine;

/// <summary>
/// The game's part, played on the stand-in in stubs/: loads the mod and its blocks, makes items,
/// places racks and aims the local player.
/// </summary>
public static class Host
{
    public const string Bundle = "#@modfolder(Alter_ArmorRacks):Resources/armorRacks.unity3d?";

    public static List<Block> Blocks;

    public static World World
    {
        get { return GameManager.Instance.World; }
    }

    /// <summary>
    /// Registers the skin material, loads the mod as the game does, then creates the blocks of
    /// Config/blocks.xml and registers a rack placeholder under each block's Model path.
    /// </summary>
    public static void Load()
    {
        PlatformManager.InternalLocalUserIdentifier = new PlatformUserIdentifierAbs();
        DataLoader.Assets[Bundle + "scuffed-plastic5-alb"] = new Material("scuffed-plastic5-alb");
        new Harmony.ArmorRacks().InitMod(new Mod());
        Blocks = Block.LoadBlocks(Path.Combine(AppContext.BaseDirectory, "Config", "blocks.xml"), typeof(BlockArmorRack).Assembly);
        foreach (Block block in Blocks)
        {
            DataLoader.Assets[block.Properties.GetString("Model")] = Placeholders.Rack(block.blockName);
        }
    }

    /// <summary>
    /// An armor item with its properties given as name, value pairs, initialised as the game does;
    /// a placeholder model is registered for each form of its "SDCS.Prefab".
    /// </summary>
    public static ItemClassArmor Item(string _name, EquipmentSlots _slot, params string[] _properties)
    {
        ItemClassArmor item = new ItemClassArmor { Name = _name, EquipSlot = _slot };
        for (int i = 0; i < _properties.Length; i += 2)
        {
            item.Properties.Values[_properties[i]] = _properties[i + 1];
        }
        foreach (string sex in new[] { "Male", "Female" })
        {
            string path = item.Properties.GetString("SDCS.Prefab").Replace("{sex}", sex);
            if (path.Contains("?"))
            {
                DataLoader.Assets[path] = Placeholders.Armor(path.Substring(path.LastIndexOf('?') + 1));
            }
        }
        item.Init();
        return item;
    }

    public static EntityPlayerLocal Player()
    {
        World.primaryPlayer = new EntityPlayerLocal(World);
        return World.primaryPlayer;
    }

    public static Transform Place(Block _block, Vector3i _blockPos)
    {
        World.SetBlockRPC(_blockPos, new BlockValue(_block));
        return World.chunk.GetBlockEntity(_blockPos).transform;
    }

    /// <summary>
    /// Points the player's aim at a collider of the rack and runs a frame of the rack's manager.
    /// </summary>
    public static void Aim(EntityPlayerLocal _player, Transform _rack, string _collider, float _distanceSq = 1f)
    {
        _player.HitInfo.bHitValid = true;
        _player.HitInfo.hitCollider = _rack.Find(_collider).GetComponent<Collider>();
        _player.HitInfo.hit.distanceSq = _distanceSq;
        _rack.GetComponent<ArmorRackManager>().Update();
    }

    /// <summary>
    /// The names of the items that are there, empty slots left out.
    /// </summary>
    public static string Names(IEnumerable<ItemValue> _items)
    {
        return string.Join(", ", _items.Where(i => i != null && i.ItemClass != null).Select(i => i.ItemClass.Name));
    }

    /// <summary>
    /// The armor parts that show on a rack, as "model/part".
    /// </summary>
    public static string Shows(Transform _rack)
    {
        return string.Join(", ", _rack.Find("ArmorPrefabs").children.SelectMany(m => m.children.Where(p => ModUtils.equipSlots.Contains(p.name) && p.gameObject.activeSelf).Select(p => m.name + "/" + p.name)));
    }

    /// <summary>
    /// The body meshes that show on a rack.
    /// </summary>
    public static string Body(Transform _rack)
    {
        return string.Join(", ", _rack.Find("Model").children.Where(m => m.gameObject.activeSelf).Select(m => m.name));
    }
}
