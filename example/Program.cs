// A short run of the mod as the game would play it: a male rack, a player who wears a helmet, an
// outfit and gloves, and two rack commands, with what the mod shows after each.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

// Load must run first: it sets the local user identifier that the placed rack's container takes as
// owner, registers the rack models that Place instantiates, and fills Host.Blocks, which is
// searched below.
Host.Load();
ItemClassArmor outfit = Host.Item("armorLeatherOutfit", EquipmentSlots.Chest, "SDCS.Prefab", Host.Bundle + "Leather{sex}");
ItemClassArmor helmet = Host.Item("armorLeatherHelmet", EquipmentSlots.Head);
ItemClassArmor gloves = Host.Item("armorLeatherGloves", EquipmentSlots.Hands, "SDCS.Prefab", Host.Bundle + "Gloves{sex}", "SDCS.Excludes", "hands");

EntityPlayerLocal player = Host.Player();
foreach (ItemClassArmor worn in new[] { helmet, outfit, gloves })
{
    // The slot index is the enum value, so the helmet goes to slot 0, the outfit to 1 and the
    // gloves to 2.
    player.equipment.SetSlotItem((int)worn.EquipSlot, new ItemValue(worn));
}

// First throws InvalidOperationException if no block's IsMale property parses as true.
Block block = Host.Blocks.First(b => b.Properties.GetBool("IsMale"));
BlockValue blockValue = new BlockValue(block);
Vector3i blockPos = new Vector3i(0, 61, 0);
Transform rack = Host.Place(block, blockPos);
// A tile entity of another type makes this cast throw; a missing one gives null, which fails only
// later at container.items.
TileEntitySecureLootContainer container = (TileEntitySecureLootContainer)Host.World.GetTileEntity(blockPos);
Console.WriteLine("Placed " + block.blockName + " at " + blockPos);

// Each line is split on commas and maps its first field to its last, so "a,b,c" gives a → c and a
// line with no comma maps to itself; a repeated key, such as two blank lines, makes ToDictionary
// throw.
var labels = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Config", "Localization.txt")).Select(l => l.Split(',')).ToDictionary(l => l[0], l => l[l.Length - 1]);
// Aim sets the player's hit info and runs one manager Update, so the text and commands below are
// read for the head collider.
Host.Aim(player, rack, "HeadCollider");
Console.WriteLine("Aiming at HeadCollider: \"" + block.GetActivationText(Host.World, blockValue, 0, blockPos, player) + "\"");
// Only enabled commands are kept, each shown by its "blockcommand_" label or by its raw text when
// no label exists.
string[] commands = block.GetBlockActivationCommands(Host.World, blockValue, 0, blockPos, player).Where(c => c.enabled).Select(c => labels.TryGetValue("blockcommand_" + c.text, out string label) ? label : c.text).ToArray();
Console.WriteLine("Commands: " + string.Join(", ", commands));

// Both commands act in turn on the same rack and player, so the swap starts from what the place
// left.
foreach (string command in new[] { "AR_Place", "AR_SwapAll" })
{
    block.OnBlockActivated(command, Host.World, 0, blockPos, blockValue, player);
    Console.WriteLine();
    Console.WriteLine(command + ":");
    // Names skips null values and values with no class, which is what a cleared slot holds.
    Console.WriteLine("  rack holds:   " + Host.Names(container.items.Select(s => s.itemValue)));
    Console.WriteLine("  player wears: " + Host.Names(player.equipment.GetItems()));
    Console.WriteLine("  armor shown:  " + Host.Shows(rack));
    Console.WriteLine("  body shown:   " + Host.Body(rack));
}
