/*
 * Turns a secure loot container block into an armor rack that players use by aiming at its head,
 * chest, hands or feet colliders. When the block's model appears, and again from GetActivationText
 * if needed, an ArmorRackManager is attached and started, and the methods here read its
 * ItemDictionary and isValid. GetActivationText builds the prompt for the aimed slot,
 * GetBlockActivationCommands enables entries of the shared command array, and OnBlockActivated
 * moves items between the container, the player's worn equipment and the inventory. Rack commands
 * that are not stopped early mark the container modified.
 */
using System;
using System.Collections.Generic;
using Platform;

public class BlockArmorRack : BlockSecureLoot
{
    /// <summary>
    /// One array shared by every rack of this block type; GetBlockActivationCommands rewrites its
    /// enabled flags by index 0 to 8 on each call and returns it, so the order here must match
    /// those indices.
    /// </summary>
    private BlockActivationCommand[] cmds = new BlockActivationCommand[]
    {
        new BlockActivationCommand("AR_Wear", "light_armor", false),
        new BlockActivationCommand("AR_Place", "ar_place", false),
        new BlockActivationCommand("AR_Take", "store_similar_up", false),
        new BlockActivationCommand("AR_PlaceHolding", "store_similar_down", false),
        new BlockActivationCommand("AR_SwapAll", "ar_swap", false),
        new BlockActivationCommand("AR_TakeAll", "store_all_up", false),
        new BlockActivationCommand("lock", "lock", false),
        new BlockActivationCommand("unlock", "unlock", false),
        new BlockActivationCommand("keypad", "keypad", false)
    };

    public BlockArmorRack()
    {
        this.HasTileEntity = true;
    }

    /// <summary>
    /// Attaches or reuses the manager on the block's model and starts its setup. Both the tile
    /// entity and the model transform must exist; otherwise nothing happens here and
    /// GetActivationText attaches the manager later.
    /// </summary>
    public override void OnBlockEntityTransformBeforeActivated(WorldBase _world, Vector3i _blockPos, BlockValue _blockValue, BlockEntityData _ebcd)
    {
        base.OnBlockEntityTransformBeforeActivated(_world, _blockPos, _blockValue, _ebcd);
        TileEntitySecureLootContainer tileEntity = _world.GetTileEntity(_blockPos) as TileEntitySecureLootContainer;
        if (tileEntity != null && _ebcd.transform != null)
        {
            ArmorRackManager armorRackManager = _ebcd.transform.gameObject.GetOrAddComponent<ArmorRackManager>();
            armorRackManager.lootContainer = tileEntity;
            armorRackManager.StartCoroutine(armorRackManager.DelayedStart(tileEntity));
        }
    }

    /// <summary>
    /// Builds the prompt for the collider under the crosshair. A filled slot yields the stored
    /// item's name, with a wear hint for the owner or an ACL member. An empty slot, when the
    /// manager marks it valid, yields a place hint for the piece worn in that slot, or else for
    /// held armor that fits it. Anything else yields an empty string.
    /// </summary>
    public override string GetActivationText(WorldBase _world, BlockValue _blockValue, int _clrIdx, Vector3i _blockPos, EntityAlive _entityFocusing)
    {
        TileEntitySecureLootContainer tileEntitySecureLootContainer = _world.GetTileEntity(_clrIdx, _blockPos) as TileEntitySecureLootContainer;
        if (tileEntitySecureLootContainer == null)
        {
            return "";
        }

        BlockEntityData blockEntity = tileEntitySecureLootContainer.chunk.GetBlockEntity(_blockPos);
        if (blockEntity == null || blockEntity.transform == null)
        {
            return "";
        }

        ArmorRackManager armorRackManager = blockEntity.transform.gameObject.GetComponent<ArmorRackManager>();
        // ItemDictionary stays null until DelayedStart runs. StartCoroutine runs DelayedStart
        // through to its yield break at once, so the dictionary exists before it is read below.
        if (!armorRackManager || armorRackManager.ItemDictionary == null)
        {
            armorRackManager = blockEntity.transform.gameObject.GetOrAddComponent<ArmorRackManager>();
            armorRackManager.lootContainer = tileEntitySecureLootContainer;
            armorRackManager.StartCoroutine(armorRackManager.DelayedStart(tileEntitySecureLootContainer));
        }

        bool isOwner = tileEntitySecureLootContainer.LocalPlayerIsOwner();
        PlatformUserIdentifierAbs internalLocalUserIdentifier = PlatformManager.InternalLocalUserIdentifier;
        PersistentPlayerData playerData = _world.GetGameManager().GetPersistentPlayerList().GetPlayerData(tileEntitySecureLootContainer.GetOwner());
        // Only players on the owner's ACL count as allowed; the owner is excluded so isOwner and
        // isAllowed never both hold.
        bool isAllowed = !isOwner && playerData != null && playerData.ACL != null && playerData.ACL.Contains(internalLocalUserIdentifier);
        WorldRayHitInfo hitInfo = ((EntityPlayerLocal)_entityFocusing).HitInfo;
        if (hitInfo.bHitValid)
        {
            PlayerActionsLocal playerInput = ((EntityPlayerLocal)_entityFocusing).playerInput;
            // The hint shows the Activate binding followed by the permanent Activate binding, each
            // as an empty string when unbound.
            string bindingXuiMarkupString = XUiUtils.GetBindingXuiMarkupString(playerInput.Activate, XUiUtils.EmptyBindingStyle.EmptyString, XUiUtils.DisplayStyle.Plain) + XUiUtils.GetBindingXuiMarkupString(playerInput.PermanentActions.Activate, XUiUtils.EmptyBindingStyle.EmptyString, XUiUtils.DisplayStyle.Plain);
            // Collider names are the ItemDictionary keys, so a hit on a filled slot finds its
            // stored stack directly.
            if (armorRackManager.ItemDictionary.ContainsKey(hitInfo.hitCollider.transform.name))
            {
                ItemStack itemStack = armorRackManager.ItemDictionary[hitInfo.hitCollider.transform.name];
                if (itemStack != null && itemStack.itemValue.ItemClass != null)
                {
                    // A player without rights sees only the item's name, with no action hint.
                    if (!isOwner && !isAllowed)
                    {
                        return itemStack.itemValue.ItemClass.GetLocalizedItemName();
                    }
                    return string.Format("Press {0} to wear {1}", bindingXuiMarkupString, itemStack.itemValue.ItemClass.GetLocalizedItemName());
                }
            }
            else if (armorRackManager.isValid)
            {
                // EquipmentSlots.Count marks that the hit collider is none of the four slot
                // colliders.
                EquipmentSlots equipmentSlot = EquipmentSlots.Count;
                switch (hitInfo.hitCollider.name)
                {
                    case "HeadCollider":
                        equipmentSlot = EquipmentSlots.Head;
                        break;
                    case "ChestCollider":
                        equipmentSlot = EquipmentSlots.Chest;
                        break;
                    case "FeetCollider":
                        equipmentSlot = EquipmentSlots.Feet;
                        break;
                    case "HandsCollider":
                        equipmentSlot = EquipmentSlots.Hands;
                        break;
                }
                if (equipmentSlot != EquipmentSlots.Count)
                {
                    // A piece already worn in that slot is named in the hint before any held
                    // piece.
                    ItemStack itemStack2 = ((EntityPlayerLocal)_entityFocusing).playerUI.xui.PlayerEquipment.GetStackFromSlot(equipmentSlot);
                    if (itemStack2 != null && itemStack2.itemValue.ItemClass != null)
                    {
                        return string.Format("Press {0} to place {1}", bindingXuiMarkupString, itemStack2.itemValue.ItemClass.GetLocalizedItemName());
                    }

                    ItemClassArmor itemClassArmor = _entityFocusing.inventory.holdingItem as ItemClassArmor;
                    if (itemClassArmor != null)
                    {
                        // Held armor counts only when its slot matches the aimed collider, e.g.
                        // held gloves give no hint on HeadCollider.
                        if (itemClassArmor.EquipSlot == equipmentSlot)
                        return string.Format("Press {0} to place {1}", bindingXuiMarkupString, _entityFocusing.inventory.holdingItem.GetLocalizedItemName());
                    }
                }
            }
        }
        return "";
    }

    /// <summary>
    /// Carries out a rack command on the aimed collider. With no valid hit, and for lock, unlock
    /// and keypad, the base secure-loot handling runs instead.
    /// </summary>
    public override bool OnBlockActivated(string _commandName, WorldBase _world, int _clrIdx, Vector3i _blockPos, BlockValue _blockValue, EntityPlayerLocal _player)
    {
        TileEntitySecureLootContainer tileEntitySecureLootContainer = _world.GetTileEntity(_clrIdx, _blockPos) as TileEntitySecureLootContainer;
        BlockEntityData blockEntity = tileEntitySecureLootContainer.chunk.GetBlockEntity(_blockPos);
        ArmorRackManager armorRackManager = blockEntity.transform.GetComponent<ArmorRackManager>();

        WorldRayHitInfo hitInfo = _player.HitInfo;
        XUiM_PlayerEquipment equipment = _player.playerUI.xui.PlayerEquipment;
        if (hitInfo.bHitValid)
        {
            if (_commandName == "AR_Wear")
            {
                // Aiming at an empty slot makes wear a handled no-op; GetBlockActivationCommands
                // can enable wear in that case.
                if (!armorRackManager.ItemDictionary.ContainsKey(hitInfo.hitCollider.transform.name))
                {
                    return true;
                }

                // Swaps the worn piece for the rack piece: the stored stack is cloned, the stack
                // worn in its slot is read before EquipItem replaces it, the rack's copy is
                // removed from the container by item value, and the previously worn stack is added
                // in its place.
                ItemStack itemStack = armorRackManager.ItemDictionary[hitInfo.hitCollider.transform.name].Clone();
                ItemStack stackFromSlot = equipment.GetStackFromSlot(((ItemClassArmor)itemStack.itemValue.ItemClass).EquipSlot);
                equipment.EquipItem(itemStack);
                tileEntitySecureLootContainer.RemoveItem(itemStack.itemValue);
                tileEntitySecureLootContainer.AddItem(stackFromSlot);
                _player.PlayOneShot("wear_armorclothes_click");
            }
            else
            {
                if (_commandName == "AR_Place")
                {
                    EquipmentSlots equipmentSlot = ModUtils.GetEquipmentSlot(hitInfo);
                    if (equipmentSlot != EquipmentSlots.Count)
                    {
                        if (equipment.Equipment.GetSlotItem((int)equipmentSlot) != null)
                        {
                            // A full container takes nothing, and the worn piece stays on.
                            if (!tileEntitySecureLootContainer.AddItem(new ItemStack(equipment.Equipment.GetSlotItem((int)equipmentSlot), 1)))
                            {
                                return true;
                            }
                            equipment.Equipment.SetSlotItem((int)equipmentSlot, null);
                            _player.equipment.Apply(_player.equipment);
                            _player.PlayOneShot("wear_armorclothes_place");
                        }
                        else
                        {
                            // With nothing worn in the aimed slot, held armor for the same slot is
                            // placed instead, and one item leaves the hand only when the container
                            // accepted the cloned stack.
                            ItemClassArmor itemClassArmor = _player.inventory.holdingItem as ItemClassArmor;
                            if (itemClassArmor != null)
                            {
                                if (itemClassArmor.EquipSlot == equipmentSlot)
                                {
                                    ItemStack heldStack = _player.inventory.holdingItemStack.Clone();
                                    if (tileEntitySecureLootContainer.AddItem(heldStack))
                                    {
                                        _player.inventory.DecHoldingItem(1);
                                        _player.PlayOneShot("wear_armorclothes_place");
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Rack items are copied and removed from the container before worn pieces are
                    // added, which frees container space for them; the copies are equipped last.
                    if (_commandName == "AR_SwapAll")
                    {
                        List<ItemStack> rackItems = new List<ItemStack>();
                        // If a container change refreshes the rack during this loop, UpdateRack
                        // assigns a new dictionary rather than editing this one, so the
                        // enumeration is not disturbed.
                        foreach (ItemStack rackStack in armorRackManager.ItemDictionary.Values)
                        {
                            rackItems.Add(rackStack.Clone());
                            tileEntitySecureLootContainer.RemoveItem(rackStack.itemValue);
                        }
                        foreach (ItemValue itemValue in equipment.Equipment.GetItems())
                        {
                            ItemClassArmor itemClassArmor2;
                            if (itemValue != null)
                            {
                                itemClassArmor2 = (itemValue.ItemClass as ItemClassArmor);
                            }
                            else
                            {
                                itemClassArmor2 = null;
                            }
                            // Wrist items are left on the player and never moved to the rack by a
                            // swap, nor is a piece that a full container cannot take.
                            if (itemClassArmor2 != null && itemClassArmor2.EquipSlot != EquipmentSlots.Wrist && tileEntitySecureLootContainer.AddItem(new ItemStack(itemValue, 1)))
                            {
                                equipment.Equipment.SetSlotItem((int)itemClassArmor2.EquipSlot, null, true);
                            }
                        }
                        // Slots whose worn piece moved to the container were cleared above; a slot
                        // whose piece the container refused still holds it when EquipItem runs.
                        foreach (ItemStack rackStack in rackItems)
                        {
                            equipment.EquipItem(rackStack);
                        }
                        _player.equipment.Apply(_player.equipment);
                        _player.PlayOneShot("wear_armorclothes_click");
                    }
                    else
                    {
                        // ItemDictionary holds the container's own stacks, not copies, so clearing
                        // a stack the inventory accepted empties that container slot directly. A
                        // stack the inventory refused stays on the rack, still carrying the
                        // TakenFromRack tag.
                        if (_commandName == "AR_TakeAll")
                        {
                            foreach (string colliderName in armorRackManager.ItemDictionary.Keys)
                            {
                                ItemStack itemStack5 = armorRackManager.ItemDictionary[colliderName];
                                itemStack5.itemValue.SetMetadata("TakenFromRack", 1, "int");
                                if (_player.PlayerUI.xui.PlayerInventory.AddItem(itemStack5))
                                {
                                    itemStack5.Clear();
                                }
                            }
                        }
                        else if (_commandName == "AR_Take")
                        {
                            // Same as AR_TakeAll for the aimed slot only; the command is enabled
                            // only when that slot is filled.
                            ItemStack itemStack6 = armorRackManager.ItemDictionary[hitInfo.hitCollider.transform.name];
                            itemStack6.itemValue.SetMetadata("TakenFromRack", 1, "int");
                            if (_player.PlayerUI.xui.PlayerInventory.AddItem(itemStack6))
                            {
                                itemStack6.Clear();
                            }
                        }
                        else
                        {
                            // Puts the held piece on the aimed slot and hands any piece already
                            // there back to the player's toolbelt.
                            if (_commandName == "AR_PlaceHolding")
                            {
                                ItemStack heldStack = _player.inventory.holdingItemStack.Clone();
                                // One item leaves the hand first; for a single held piece that
                                // frees the held slot, which is the preferred slot for the rack
                                // piece and, when the container is full, for the held piece.
                                _player.inventory.DecHoldingItem(1);
                                if (armorRackManager.ItemDictionary.ContainsKey(hitInfo.hitCollider.transform.name))
                                {
                                    ItemStack rackStack = armorRackManager.ItemDictionary[hitInfo.hitCollider.transform.name].Clone();
                                    tileEntitySecureLootContainer.RemoveItem(rackStack.itemValue);
                                    _player.PlayerUI.xui.PlayerInventory.AddItemToPreferredToolbeltSlot(rackStack, _player.inventory.holdingItemIdx);
                                }
                                // A full container gives the held piece back to the hand.
                                if (!tileEntitySecureLootContainer.AddItem(heldStack))
                                {
                                    _player.PlayerUI.xui.PlayerInventory.AddItemToPreferredToolbeltSlot(heldStack, _player.inventory.holdingItemIdx);
                                }
                                _player.PlayOneShot("wear_armorclothes_place");
                            }
                            else
                            {
                                return base.OnBlockActivated(_commandName, _world, _clrIdx, _blockPos, _blockValue, _player);
                            }
                        }
                    }
                }
            }
            tileEntitySecureLootContainer.SetModified();
            return true;
        }
        return base.OnBlockActivated(_commandName, _world, _clrIdx, _blockPos, _blockValue, _player);
    }

    /// <summary>
    /// Sets each command's enabled flag from the aimed collider and the player's rights, then
    /// returns the shared array. Every rack command and lock need the owner or a player on the
    /// owner's ACL; unlock needs the owner.
    /// </summary>
    public override BlockActivationCommand[] GetBlockActivationCommands(WorldBase _world, BlockValue _blockValue, int _clrIdx, Vector3i _blockPos, EntityAlive _entityFocusing)
    {
        TileEntitySecureLootContainer tileEntitySecureLootContainer = _world.GetTileEntity(_clrIdx, _blockPos) as TileEntitySecureLootContainer;
        if (tileEntitySecureLootContainer == null)
        {
            return Array.Empty<BlockActivationCommand>();
        }

        bool isOwner = tileEntitySecureLootContainer.LocalPlayerIsOwner();
        PlatformUserIdentifierAbs internalLocalUserIdentifier = PlatformManager.InternalLocalUserIdentifier;
        PersistentPlayerData playerData = _world.GetGameManager().GetPersistentPlayerList().GetPlayerData(tileEntitySecureLootContainer.GetOwner());
        bool isAllowed = !isOwner && playerData != null && playerData.ACL != null && playerData.ACL.Contains(internalLocalUserIdentifier);

        BlockEntityData blockEntity = tileEntitySecureLootContainer.chunk.GetBlockEntity(_blockPos);
        ArmorRackManager armorRackManager = blockEntity.transform.GetComponent<ArmorRackManager>();

        WorldRayHitInfo hitInfo = ((EntityPlayerLocal)_entityFocusing).HitInfo;
        bool slotFilled = false;
        // The aimed collider already holds an item on the rack.
        if (hitInfo.bHitValid && armorRackManager.ItemDictionary.ContainsKey(hitInfo.hitCollider.transform.name))
        {
            slotFilled = true;
        }


        cmds[0].enabled = (slotFilled && (isOwner || isAllowed));

        bool wearsSlotPiece = false;
        EquipmentSlots equipmentSlot = EquipmentSlots.Count;
        if (hitInfo.bHitValid)
        {
            equipmentSlot = ModUtils.GetEquipmentSlot(hitInfo);
        }
        if (equipmentSlot != EquipmentSlots.Count && _entityFocusing.equipment.GetSlotItem((int)equipmentSlot) != null)
        {
            wearsSlotPiece = true;
        }

        // Place needs an empty slot that Update marked valid and a piece worn in that slot, e.g.
        // an empty HandsCollider while wearing gloves.
        cmds[1].enabled = (!slotFilled && armorRackManager.isValid && wearsSlotPiece && (isOwner || isAllowed));
        cmds[2].enabled = (slotFilled && (isOwner || isAllowed));

        bool holdsSlotArmor = false;
        // Place Holding needs held armor matching the aimed slot whether or not the slot is
        // filled; OnBlockActivated then trades the held and stored pieces.
        if (equipmentSlot != EquipmentSlots.Count && _entityFocusing.inventory.holdingItem is ItemClassArmor)
        {
            if (((ItemClassArmor)_entityFocusing.inventory.holdingItem).EquipSlot == equipmentSlot)
            {
                holdsSlotArmor = true;
            }
        }
        cmds[3].enabled = (holdsSlotArmor && (isOwner || isAllowed));

        // Swap All is offered when the container holds anything or the player wears any armor
        // piece.
        bool canSwap = !tileEntitySecureLootContainer.IsEmpty();
        if (!canSwap)
        {
            ItemValue[] items = _entityFocusing.equipment.GetItems();
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i] != null && items[i].ItemClass is ItemClassArmor)
                {
                    canSwap = true;
                    break;
                }
            }
        }
        cmds[4].enabled = (canSwap && (isOwner || isAllowed));
        cmds[5].enabled = (!tileEntitySecureLootContainer.IsEmpty() && (isOwner || isAllowed));

        // When Place, Take and Place Holding are all off, Wear is enabled for any rights holder
        // even on an empty slot; with a valid hit, OnBlockActivated treats that as a handled
        // no-op.
        if (!cmds[1].enabled && !cmds[2].enabled && !cmds[3].enabled)
        {
            cmds[0].enabled = (isOwner || isAllowed);
        }

        cmds[6].enabled = (!tileEntitySecureLootContainer.IsLocked() && (isOwner || isAllowed));
        cmds[7].enabled = (tileEntitySecureLootContainer.IsLocked() && isOwner);
        // Since && binds tighter than ||, the keypad shows for the owner, or for a player not yet
        // allowed when the container is locked and has a password.
        cmds[8].enabled = (!tileEntitySecureLootContainer.IsUserAllowed(internalLocalUserIdentifier) && tileEntitySecureLootContainer.HasPassword() && tileEntitySecureLootContainer.IsLocked() || isOwner);
        return cmds;
    }

}
