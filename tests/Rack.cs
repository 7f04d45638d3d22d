/*
 * Provides the shared fixture. Game loads the mod once, with its console output captured, and
 * defines the test items; Rack places a rack block at a fresh position for the local player and
 * wraps the block's activation entry points. Each Rack constructor resets the local user to
 * Game.Owner, so an identity change made in one test does not carry into the next rack. Tests run
 * one at a time, since they share static state such as the local user and the placement counter.
 */
using System;
using System.IO;
using System.Linq;
using Platform;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The mod, loaded once for the whole run as the game loads it, and the items that the tests use.
/// </summary>
public static class Game
{
    public static readonly string LoadLog;
    /// <summary>
    /// This is the local user identity read after loading, which every Rack restores so that
    /// ownership checks see the owner.
    /// </summary>
    public static readonly PlatformUserIdentifierAbs Owner;
    public static readonly ItemClassArmor Outfit, Helmet, Gloves, Boots, Watch;
    /// <summary>
    /// A plain non-armor item, used to fill container slots.
    /// </summary>
    public static readonly ItemClass Cloth = new ItemClass { Name = "resourceTestCloth" };

    static Game()
    {
        TextWriter stdout = Console.Out;
        StringWriter log = new StringWriter();
        // Console output is redirected only around Host.Load and restored afterwards, so nothing
        // printed later is captured.
        Console.SetOut(log);
        Host.Load();
        Console.SetOut(stdout);
        LoadLog = log.ToString();
        Owner = PlatformManager.InternalLocalUserIdentifier;
        // The {sex} placeholder is resolved per rack form, so Outfit{sex} shows as outfitmale on a
        // male rack and as outfitfemale on a female one.
        Outfit = Host.Item("armorTestOutfit", EquipmentSlots.Chest, "SDCS.Prefab", Host.Bundle + "Outfit{sex}");
        Helmet = Host.Item("armorTestHelmet", EquipmentSlots.Head);
        // Gloves carry SDCS.Excludes set to hands, which the mesh-hiding test relies on.
        Gloves = Host.Item("armorTestGloves", EquipmentSlots.Hands, "SDCS.Prefab", Host.Bundle + "Gloves{sex}", "SDCS.Excludes", "hands");
        Boots = Host.Item("armorTestBoots", EquipmentSlots.Feet, "SDCS.Prefab", Host.Bundle + "Boots{sex}");
        Watch = Host.Item("armorTestWatch", EquipmentSlots.Wrist);
    }
}

/// <summary>
/// A rack placed by its owner, the local player, at a place of its own, and that player.
/// </summary>
public class Rack
{
    /// <summary>
    /// This counter sets each rack's x coordinate, so racks land at (1,61,0), then (2,61,0), and so
    /// on, never on the same block.
    /// </summary>
    private static int placed;

    public readonly Block Block;
    public readonly Vector3i Pos;
    public readonly Transform Transform;
    public readonly TileEntitySecureLootContainer Container;
    public readonly EntityPlayerLocal Player;

    public Rack(bool _male = true)
    {
        PlatformManager.InternalLocalUserIdentifier = Game.Owner;
        this.Player = Host.Player();
        // Picks the first block whose IsMale property equals _male, so the default true gives the
        // male rack.
        this.Block = Host.Blocks.First(b => b.Properties.GetBool("IsMale") == _male);
        this.Pos = new Vector3i(++placed, 61, 0);
        this.Transform = Host.Place(this.Block, this.Pos);
        this.Container = (TileEntitySecureLootContainer)Host.World.GetTileEntity(this.Pos);
    }

    public ArmorRackManager Manager
    {
        // The manager is looked up on every access, so after it is destroyed and recreated this
        // returns the new one.
        get { return this.Transform.GetComponent<ArmorRackManager>(); }
    }

    public static ItemStack Stack(ItemClass _item)
    {
        return new ItemStack(new ItemValue(_item), 1);
    }

    public void Store(params ItemClass[] _items)
    {
        foreach (ItemClass item in _items)
        {
            this.Container.AddItem(Stack(item));
        }
        // Marks the container changed after all adds, which the display assertions depend on.
        this.Container.SetModified();
    }

    public void Wear(params ItemClassArmor[] _items)
    {
        foreach (ItemClassArmor item in _items)
        {
            // Each piece goes into the equipment slot named by its EquipSlot, replacing whatever
            // is there.
            this.Player.equipment.SetSlotItem((int)item.EquipSlot, new ItemValue(item));
        }
    }

    public void Aim(string _collider, float _distanceSq = 1f)
    {
        Host.Aim(this.Player, this.Transform, _collider, _distanceSq);
    }

    public string Text()
    {
        return this.Block.GetActivationText(Host.World, new BlockValue(this.Block), 0, this.Pos, this.Player);
    }

    public string Commands()
    {
        // Only enabled commands are listed, by their text and joined with spaces, so an empty
        // string means no command is enabled.
        return string.Join(" ", this.Block.GetBlockActivationCommands(Host.World, new BlockValue(this.Block), 0, this.Pos, this.Player).Where(c => c.enabled).Select(c => c.text));
    }

    public void Run(string _command)
    {
        // Fails the test unless the block reports the command as handled.
        Assert.True(this.Block.OnBlockActivated(_command, Host.World, 0, this.Pos, new BlockValue(this.Block), this.Player));
    }

    public string Holds()
    {
        // Lists the item value of every container slot; how empty slots appear is up to
        // Host.Names.
        return Host.Names(this.Container.items.Select(s => s.itemValue));
    }

    public string Wears()
    {
        return Host.Names(this.Player.equipment.GetItems());
    }

    public string Bag()
    {
        return Host.Names(this.Player.bag.Select(s => s.itemValue));
    }
}
