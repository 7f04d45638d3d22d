/*
 * Checks each player-facing job of the armor rack mod end to end: that loading applies its
 * patches, that item setup records prefab names, that a placed rack gets its manager, and that
 * each activation command moves armor between the rack's container and the player's equipment,
 * toolbelt and bag. Each test builds a fresh Rack, fills it with Store or Wear, and aims at a
 * named collider with Aim. It then reads the prompt with Text or the menu with Commands, or runs a
 * command with Run. Results are compared as name lists from Holds, Wears, Bag and Host.Shows.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

/// <summary>
/// One test for each job of the mod, run as the game runs it.
/// </summary>
public class JobTests
{
    [Fact]
    public void LoadLogsAndAppliesEveryPatch()
    {
        // The load log is the console output that Game's static constructor captured around
        // Host.Load, so this reads what the mod printed while loading.
        Assert.Contains("Loading Patch: Harmony.ArmorRacks", Game.LoadLog);
        string[] patched = HarmonyLib.Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToArray();
        // Sorting makes the check independent of enumeration order, and equality also means that
        // no method beyond these three is patched.
        Assert.Equal(new[] { "Equipment.PreferredItemSlot", "ItemClass.Init", "TileEntity.NotifyListeners" }, patched.OrderBy(n => n));
    }

    [Fact]
    public void ItemInitRecordsBothFormsOfAStarPrefab()
    {
        // A trailing star in the prefab path stands for both forms: "Gear/star*" must be recorded
        // as "Gear/starmale" in the male list and as "Gear/starfemale" in the female list.
        Host.Item("armorStarShirt", EquipmentSlots.Chest, "SDCS.Prefab", "Gear/star*");
        Assert.Contains("Gear/starmale", ModUtils.armorPrefabsMaleList);
        Assert.Contains("Gear/starfemale", ModUtils.armorPrefabsFemaleList);
    }

    [Fact]
    public void PlacingARackSetsUpItsManager()
    {
        // Placement alone must run the manager's setup: init is set, isMale is true because the
        // default Rack uses the male block, and ArmorPrefabs is bound to the child transform of
        // that name.
        Rack rack = new Rack();
        Assert.True(rack.Manager.init);
        Assert.True(rack.Manager.isMale);
        Assert.Same(rack.Transform.Find("ArmorPrefabs"), rack.Manager.ArmorPrefabs);

        // A rack whose tile entity came after its model gets its manager from GetActivationText.
        Object.DestroyImmediate(rack.Manager);
        // Text on a rack with no manager must add and initialize one, while still returning an
        // empty prompt here.
        Assert.Equal("", rack.Text());
        Assert.True(rack.Manager.init);
    }

    [Fact]
    public void StoredArmorShowsOnTheMannequin()
    {
        Rack rack = new Rack();
        rack.Store(Game.Outfit, Game.Helmet);
        // The helmet has no SDCS.Prefab, yet it is expected to show through outfitmale/head, as
        // the place test below also shows.
        Assert.Equal("outfitmale/head, outfitmale/body", Host.Shows(rack.Transform));
        // There is one dictionary entry per occupied slot, keyed by that slot's collider name.
        Assert.Equal(new[] { "ChestCollider", "HeadCollider" }, rack.Manager.ItemDictionary.Keys.OrderBy(k => k));
        // Single asserts that the stored pieces produce exactly one model under ArmorPrefabs.
        Transform model = Assert.Single(rack.Transform.Find("ArmorPrefabs").children);
        // The body mesh must use the mod's skin material, and the model must carry no hinge joint
        // and no animator controller.
        Assert.Equal(ModUtils.SkinMaterial.name, model.Find("body").GetComponent<Renderer>().material.name);
        Assert.Null(model.GetComponent<HingeJoint>());
        Assert.Null(model.GetComponent<Animator>().runtimeAnimatorController);
    }

    [Fact]
    public void AimingAtAnEmptySlotInRangeIsValid()
    {
        Rack rack = new Rack();
        // Aim uses its default squared distance of 1, and the head slot is empty, so the aim must
        // count as valid.
        rack.Aim("HeadCollider");
        Assert.True(rack.Manager.isValid);
    }

    [Fact]
    public void PromptOffersToWearOrPlace()
    {
        Rack rack = new Rack();
        rack.Store(Game.Outfit);
        rack.Aim("ChestCollider");
        // Aiming at an occupied slot offers to wear the rack's piece there.
        Assert.Equal("Press E to wear armorTestOutfit", rack.Text());
        rack.Wear(Game.Helmet);
        rack.Aim("HeadCollider");
        Assert.Equal("Press E to place armorTestHelmet", rack.Text());
        // The boots sit only in toolbelt slot 0 and are not worn, yet placing into the feet slot
        // is still offered.
        rack.Player.inventory.toolbelt[0] = Rack.Stack(Game.Boots);
        rack.Aim("FeetCollider");
        Assert.Equal("Press E to place armorTestBoots", rack.Text());
        rack.Aim("HandsCollider");
        // An empty slot with nothing worn or held for it gives an empty prompt.
        Assert.Equal("", rack.Text());
    }

    [Fact]
    public void CommandMenuFollowsTheAimAndTheArmor()
    {
        Rack rack = new Rack();
        rack.Store(Game.Outfit);
        rack.Aim("ChestCollider");
        // With a piece aimed at, wear and take are offered; lock and keypad are also listed
        // because the local player owns the rack.
        Assert.Equal("AR_Wear AR_Take AR_SwapAll AR_TakeAll lock keypad", rack.Commands());
        rack.Wear(Game.Helmet);
        rack.Player.inventory.toolbelt[0] = Rack.Stack(Game.Helmet);
        rack.Aim("HeadCollider");
        // An empty head slot, with a helmet both worn and in the toolbelt, offers placing from
        // equipment and from the held stack.
        Assert.Equal("AR_Place AR_PlaceHolding AR_SwapAll AR_TakeAll lock keypad", rack.Commands());
    }

    [Fact]
    public void WearSwapsTheAimedPieceWithTheWornOne()
    {
        // Host.Bundle plus a {sex} placeholder names one prefab per form, and the male rack
        // resolves it to coatmale, as the last assertion expects.
        ItemClassArmor coat = Host.Item("armorTestCoat", EquipmentSlots.Chest, "SDCS.Prefab", Host.Bundle + "Coat{sex}");
        Rack rack = new Rack();
        rack.Store(Game.Outfit);
        rack.Wear(coat);
        rack.Aim("ChestCollider");
        // Wear on the chest slot trades the rack's outfit for the worn coat, and the display
        // follows the new rack contents.
        rack.Run("AR_Wear");
        Assert.Equal("armorTestOutfit", rack.Wears());
        Assert.Equal("armorTestCoat", rack.Holds());
        Assert.Equal("coatmale/body", Host.Shows(rack.Transform));
    }

    [Fact]
    public void PlaceMovesTheWornPieceOntoTheRack()
    {
        Rack rack = new Rack();
        rack.Wear(Game.Helmet, Game.Boots);
        rack.Aim("HeadCollider");
        // Place moves only the aimed slot's worn piece, so the boots stay equipped.
        rack.Run("AR_Place");
        Assert.Equal("armorTestHelmet", rack.Holds());
        Assert.Equal("armorTestBoots", rack.Wears());
        Assert.Equal("outfitmale/head", Host.Shows(rack.Transform));

        // A full rack takes nothing, and the worn piece stays on.
        Rack full = new Rack();
        // Repeating cloth items.Length times fills every container slot with a non-armor item.
        full.Store(Enumerable.Repeat(Game.Cloth, full.Container.items.Length).ToArray());
        full.Wear(Game.Helmet);
        full.Aim("HeadCollider");
        full.Run("AR_Place");
        Assert.Equal("armorTestHelmet", full.Wears());
    }

    [Fact]
    public void TakeMovesTheAimedPieceIntoTheInventory()
    {
        Rack rack = new Rack();
        rack.Store(Game.Boots, Game.Helmet);
        rack.Aim("FeetCollider");
        // Take removes only the aimed feet piece; the helmet stays on the rack and keeps its
        // display.
        rack.Run("AR_Take");
        Assert.Equal("armorTestHelmet", rack.Holds());
        Assert.Equal("armorTestBoots", rack.Bag());
        Assert.Equal("outfitmale/head", Host.Shows(rack.Transform));
    }

    [Fact]
    public void PlaceHoldingSwapsTheHeldPieceWithTheRacksPiece()
    {
        ItemClassArmor sandals = Host.Item("armorTestSandals", EquipmentSlots.Feet, "SDCS.Prefab", Host.Bundle + "Sandals{sex}");
        Rack rack = new Rack();
        rack.Store(Game.Boots);
        // The held stack is the one at holdingItemIdx, so the sandals go into toolbelt slot 2 to
        // be the held item.
        rack.Player.inventory.holdingItemIdx = 2;
        rack.Player.inventory.toolbelt[2] = Rack.Stack(sandals);
        rack.Aim("FeetCollider");
        rack.Run("AR_PlaceHolding");
        Assert.Equal("armorTestSandals", rack.Holds());
        // The boots taken from the rack land in the same toolbelt slot that the sandals left.
        Assert.Equal(Game.Boots, rack.Player.inventory.toolbelt[2].itemValue.ItemClass);
        Assert.Equal("sandalsmale/feet", Host.Shows(rack.Transform));

        // A full rack with that slot empty leaves the held piece in the hand.
        Rack full = new Rack();
        full.Store(Enumerable.Repeat(Game.Cloth, full.Container.items.Length).ToArray());
        // Slot 0 is the held index here, which the holdingItem assertion relies on.
        full.Player.inventory.toolbelt[0] = Rack.Stack(sandals);
        full.Aim("FeetCollider");
        full.Run("AR_PlaceHolding");
        Assert.Equal(sandals, full.Player.inventory.holdingItem);
    }

    [Fact]
    public void SwapAllTradesTheRackForTheWornArmorButTheWrist()
    {
        Rack rack = new Rack();
        rack.Store(Game.Outfit);
        rack.Wear(Game.Helmet, Game.Boots, Game.Watch);
        rack.Aim("ChestCollider");
        // SwapAll covers every slot but the wrist: the helmet and boots go onto the rack, the
        // outfit comes off it, and the watch stays worn.
        rack.Run("AR_SwapAll");
        Assert.Equal("armorTestOutfit, armorTestWatch", rack.Wears());
        Assert.Equal("armorTestHelmet, armorTestBoots", rack.Holds());
        // The boots show through their own prefab as bootsmale/feet, while the helmet shows
        // through outfitmale/head.
        Assert.Equal("outfitmale/head, bootsmale/feet", Host.Shows(rack.Transform));

        // A full rack takes nothing, and the worn piece stays on.
        Rack full = new Rack();
        full.Store(Enumerable.Repeat(Game.Cloth, full.Container.items.Length).ToArray());
        full.Wear(Game.Helmet);
        full.Aim("HeadCollider");
        // Aimed at the head slot, SwapAll on a full rack must still leave the helmet worn.
        full.Run("AR_SwapAll");
        Assert.Equal("armorTestHelmet", full.Wears());
    }

    [Fact]
    public void TakeAllMovesEveryPieceIntoTheInventory()
    {
        Rack rack = new Rack();
        rack.Store(Game.Outfit, Game.Boots);
        rack.Aim("HeadCollider");
        // TakeAll ignores the aimed slot: the head slot is empty here, yet every piece still
        // moves.
        rack.Run("AR_TakeAll");
        Assert.Equal("", rack.Holds());
        // Pieces reach the bag rather than being equipped, in the order in which they were stored.
        Assert.Equal("armorTestOutfit, armorTestBoots", rack.Bag());
        Assert.Equal("", Host.Shows(rack.Transform));
    }

    [Fact]
    public void ArmorTakenFromARackIsNotPutOn()
    {
        Rack rack = new Rack();
        ItemStack boots = Rack.Stack(Game.Boots);
        // TakenFromRack set to 1 marks a stack coming off a rack, and AddItem must then put it in
        // the bag instead of equipping it.
        boots.itemValue.SetMetadata("TakenFromRack", 1, "int");
        Assert.True(rack.Player.PlayerUI.xui.PlayerInventory.AddItem(boots));
        Assert.Equal("", rack.Wears());
        Assert.Equal("armorTestBoots", rack.Bag());
        // The mark is spent by the first check; then the piece goes on its own slot as any other.
        Assert.Equal(0, rack.Player.bag[0].itemValue.GetMetadata("TakenFromRack"));
        // Adding the same stack again, with the mark now 0, equips it on the feet slot.
        Assert.True(rack.Player.PlayerUI.xui.PlayerInventory.AddItem(rack.Player.bag[0]));
        Assert.NotNull(rack.Player.equipment.GetSlotItem((int)EquipmentSlots.Feet));
        // An unmarked helmet is equipped directly, so both pieces end up worn.
        Assert.True(rack.Player.PlayerUI.xui.PlayerInventory.AddItem(Rack.Stack(Game.Helmet)));
        Assert.Equal("armorTestHelmet, armorTestBoots", rack.Wears());
    }

    [Fact]
    public void LockAndUnlockGoToTheSecureLootBlock()
    {
        Rack rack = new Rack();
        rack.Aim("HeadCollider");
        // Lock and unlock reach the container through the rack's command handler, and unlock is
        // listed once the container is locked.
        rack.Run("lock");
        Assert.True(rack.Container.IsLocked());
        Assert.Contains("unlock", rack.Commands().Split(' '));
        rack.Run("unlock");
        Assert.False(rack.Container.IsLocked());
        // Run asserts that the block reports keypad as handled.
        rack.Run("keypad");
    }
}
