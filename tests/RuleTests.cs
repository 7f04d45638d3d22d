/*
 * Checks the rules beneath the jobs: how lock state, ownership, ACL membership and a password
 * change the command list and prompt; when an aim counts as valid; how a female rack picks its
 * models and skin tint; how SDCS.Excludes and BaseSDCS change what is shown; how prefab paths are
 * split into male and female lists; and what TakeAll does when the bag lacks space. Each test
 * builds its own Rack and reads results through its helpers and Host.
 */
using Platform;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that the jobs rest on: access, the aim check, the display and the item lists.
/// </summary>
public class RuleTests
{
    [Fact]
    public void AccessDecidesCommandsAndPrompt()
    {
        Rack rack = new Rack();
        rack.Store(Game.Outfit);
        rack.Aim("ChestCollider");
        rack.Container.SetLocked(true);
        // For the owner, a locked rack offers unlock in place of lock, plus keypad.
        Assert.Equal("AR_Wear AR_Take AR_SwapAll AR_TakeAll unlock keypad", rack.Commands());

        PlatformUserIdentifierAbs friend = new PlatformUserIdentifierAbs();
        // Adding friend to the owner's ACL and making friend the local user gives an allowed
        // non-owner, who keeps the armor commands but loses unlock and keypad.
        Host.World.GetGameManager().GetPersistentPlayerList().Players[Game.Owner] = new PersistentPlayerData { ACL = { friend } };
        PlatformManager.InternalLocalUserIdentifier = friend;
        Assert.Equal("AR_Wear AR_Take AR_SwapAll AR_TakeAll", rack.Commands());
        rack.Container.SetLocked(false);
        // Once the rack is unlocked, the friend gets lock but still no keypad.
        Assert.Equal("AR_Wear AR_Take AR_SwapAll AR_TakeAll lock", rack.Commands());
        Assert.Equal("Press E to wear armorTestOutfit", rack.Text());

        PlatformManager.InternalLocalUserIdentifier = new PlatformUserIdentifierAbs();
        // A stranger sees only the item name with no press prompt, and gets no commands whether
        // the rack is locked or not, until a password is set and keypad alone appears.
        Assert.Equal("armorTestOutfit", rack.Text());
        Assert.Equal("", rack.Commands());
        rack.Container.SetLocked(true);
        Assert.Equal("", rack.Commands());
        rack.Container.password = "1234";
        Assert.Equal("keypad", rack.Commands());
    }

    [Fact]
    public void AimIsValidOnlyAtAnEmptySlotInRange()
    {
        Rack rack = new Rack();
        rack.Store(Game.Outfit);
        // A squared distance of 17 must fail the range check, so even the empty head slot is
        // invalid.
        rack.Aim("HeadCollider", 17f);
        Assert.False(rack.Manager.isValid);
        // A collider child named Base is not a slot collider, so aiming at it must not be valid.
        new GameObject("Base").AddComponent<Collider>().transform.parent = rack.Transform;
        rack.Aim("Base");
        Assert.False(rack.Manager.isValid);
        rack.Aim("ChestCollider");
        // The chest slot holds the outfit, so a taken slot is invalid even in range.
        Assert.False(rack.Manager.isValid);
    }

    [Fact]
    public void FemaleRackShowsTheFemaleFormInItsTint()
    {
        Rack male = new Rack();
        // A male rack holding the same outfit is the untinted reference for the comparison below.
        male.Store(Game.Outfit);
        Rack rack = new Rack(false);
        rack.Store(Game.Outfit);
        Assert.Equal("outfitfemale/body", Host.Shows(rack.Transform));
        // The tint has red, green and blue components of 255, 200 and 160 out of 255.
        Color tint = new Color(1f, 200f / 255f, 160f / 255f);
        Assert.Equal(tint, Skin(rack).GetColor("_Color"));
        // The untinted rack keeps its own skin.
        Assert.NotEqual(tint, Skin(male).GetColor("_Color"));
    }

    private static Material Skin(Rack _rack)
    {
        return _rack.Transform.Find("ArmorPrefabs").children[0].Find("body").GetComponent<Renderer>().material;
    }

    [Fact]
    public void ExcludesHidesOnlyItsBodyMeshUntilThePieceLeaves()
    {
        Rack rack = new Rack();
        rack.Store(Game.Gloves);
        Assert.Equal("glovesmale/hands", Host.Shows(rack.Transform));
        // The gloves exclude hands, so meshHands is hidden while they are on the rack.
        Assert.Equal("meshHead, meshBody, meshFeet", Host.Body(rack.Transform));
        // Removing the gloves and marking the container changed must hide their model, restore
        // meshHands and empty the dictionary.
        rack.Container.RemoveItem(new ItemValue(Game.Gloves));
        rack.Container.SetModified();
        Assert.Equal("", Host.Shows(rack.Transform));
        Assert.Equal("meshHead, meshBody, meshHands, meshFeet", Host.Body(rack.Transform));
        Assert.Empty(rack.Manager.ItemDictionary);
    }

    [Fact]
    public void CosmeticWithBaseSdcsShowsItsBaseModel()
    {
        ItemClass dye = new ItemClass { Name = "modTestBootsLook" };
        // The cosmetic's BaseSDCS names the boots, so slippers carrying it as a cosmetic mod must
        // show the boots model instead of their own.
        dye.Properties.Values["BaseSDCS"] = "armorTestBoots";
        dye.Init();
        ItemClassArmor slippers = Host.Item("armorTestSlippers", EquipmentSlots.Feet, "SDCS.Prefab", Host.Bundle + "Slippers{sex}");
        Rack rack = new Rack();
        ItemStack stack = Rack.Stack(slippers);
        stack.itemValue.CosmeticMods = new[] { new ItemValue(dye) };
        rack.Container.AddItem(stack);
        rack.Container.SetModified();
        Assert.Equal("bootsmale/feet", Host.Shows(rack.Transform));
    }

    [Fact]
    public void PrefabListsTakeMaleAndFemaleFormsApart()
    {
        // Paths ending in Male or Female must go only to the matching list, unlike the star form,
        // which fills both.
        Host.Item("armorMaleVest", EquipmentSlots.Chest, "SDCS.Prefab", "Gear/vestMale");
        Host.Item("armorFemaleVest", EquipmentSlots.Chest, "SDCS.Prefab", "Gear/vestFemale");
        Assert.Contains("Gear/vestMale", ModUtils.armorPrefabsMaleList);
        Assert.DoesNotContain("Gear/vestMale", ModUtils.armorPrefabsFemaleList);
        Assert.Contains("Gear/vestFemale", ModUtils.armorPrefabsFemaleList);
        Assert.DoesNotContain("Gear/vestFemale", ModUtils.armorPrefabsMaleList);
    }

    [Fact]
    public void TakeAllLeavesWhatDoesNotFit()
    {
        Rack rack = new Rack();
        rack.Store(Game.Outfit, Game.Boots);
        // A one-slot bag takes the outfit, so the boots must stay on the rack.
        rack.Player.bag = ItemStack.CreateArray(1);
        rack.Aim("HeadCollider");
        rack.Run("AR_TakeAll");
        Assert.Equal("armorTestOutfit", rack.Bag());
        Assert.Equal("armorTestBoots", rack.Holds());
    }
}
