// Stand-in for the game's items, equipment and inventory, which can't run here: only the members
// that the mod and its host call.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public enum EquipmentSlots
{
    Head,
    Chest,
    Hands,
    Feet,
    Wrist,
    Count
}

public class ItemClass
{
    private static readonly Dictionary<string, ItemClass> byName = new Dictionary<string, ItemClass>();

    public string Name;

    public DynamicProperties Properties = new DynamicProperties();

    public SlotData SDCSData = new SlotData();

    public class SlotData
    {
        public string PrefabName;
    }

    /// <summary>
    /// Reads the item's model from its properties and makes the class findable by its name.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Init()
    {
        this.SDCSData.PrefabName = this.Properties.GetString("SDCS.Prefab");
        byName[this.Name] = this;
    }

    public static ItemClass GetItemClass(string _name)
    {
        ItemClass itemClass;
        return byName.TryGetValue(_name, out itemClass) ? itemClass : null;
    }

    public static ItemValue GetItem(string _name)
    {
        return new ItemValue(GetItemClass(_name));
    }

    /// <summary>
    /// This gives the raw name, so prompts read "armorTestOutfit"; the game gives the localized
    /// name instead.
    /// </summary>
    public string GetLocalizedItemName()
    {
        return this.Name;
    }
}

public class ItemClassArmor : ItemClass
{
    public EquipmentSlots EquipSlot;
}

public class ItemValue
{
    private Dictionary<string, object> metadata = new Dictionary<string, object>();

    public ItemClass ItemClass;

    public ItemValue[] CosmeticMods = new ItemValue[0];

    public ItemValue(ItemClass _itemClass = null)
    {
        this.ItemClass = _itemClass;
    }

    public bool HasMetadata(string _key)
    {
        return this.metadata.ContainsKey(_key);
    }

    public object GetMetadata(string _key)
    {
        return this.metadata[_key];
    }

    public void SetMetadata(string _key, object _value, string _typeTag)
    {
        this.metadata[_key] = _value;
    }

    public ItemValue Clone()
    {
        ItemValue copy = new ItemValue(this.ItemClass);
        copy.CosmeticMods = (ItemValue[])this.CosmeticMods.Clone();
        copy.metadata = new Dictionary<string, object>(this.metadata);
        return copy;
    }
}

public class ItemStack
{
    public ItemValue itemValue;

    public int count;

    public ItemStack(ItemValue _itemValue = null, int _count = 0)
    {
        this.itemValue = _itemValue ?? new ItemValue();
        this.count = _count;
    }

    public static ItemStack[] CreateArray(int _size)
    {
        ItemStack[] stacks = new ItemStack[_size];
        for (int i = 0; i < _size; i++)
        {
            stacks[i] = new ItemStack();
        }
        return stacks;
    }

    public ItemStack Clone()
    {
        return new ItemStack(this.itemValue.Clone(), this.count);
    }

    public bool IsEmpty()
    {
        return this.itemValue.ItemClass == null || this.count < 1;
    }

    public void Clear()
    {
        this.itemValue = new ItemValue();
        this.count = 0;
    }
}

public class Equipment
{
    private readonly ItemValue[] slots = new ItemValue[(int)EquipmentSlots.Count];

    public ItemValue[] GetItems()
    {
        return this.slots;
    }

    public ItemValue GetSlotItem(int _slot)
    {
        return this.slots[_slot];
    }

    public void SetSlotItem(int _slot, ItemValue _item, bool _isLocal = true)
    {
        this.slots[_slot] = _item;
    }

    public void Apply(Equipment _equipment)
    {
        Array.Copy(_equipment.slots, this.slots, this.slots.Length);
    }

    /// <summary>
    /// The slot that an item goes on when it enters the inventory: an armor piece's own slot, else -1.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int PreferredItemSlot(ItemStack _itemStack)
    {
        ItemClassArmor armor = _itemStack.itemValue.ItemClass as ItemClassArmor;
        return armor == null ? -1 : (int)armor.EquipSlot;
    }
}

public class Inventory
{
    public ItemStack[] toolbelt = ItemStack.CreateArray(10);

    public int holdingItemIdx;

    public ItemStack holdingItemStack
    {
        get { return this.toolbelt[this.holdingItemIdx]; }
    }

    public ItemClass holdingItem
    {
        get { return this.holdingItemStack.itemValue.ItemClass; }
    }

    public void DecHoldingItem(int _count)
    {
        this.holdingItemStack.count -= _count;
        if (this.holdingItemStack.count < 1)
        {
            this.holdingItemStack.Clear();
        }
    }
}

public class XUiM_PlayerEquipment
{
    private readonly EntityAlive player;

    public XUiM_PlayerEquipment(EntityAlive _player)
    {
        this.player = _player;
    }

    public Equipment Equipment
    {
        get { return this.player.equipment; }
    }

    public ItemStack GetStackFromSlot(EquipmentSlots _slot)
    {
        ItemValue item = this.Equipment.GetSlotItem((int)_slot);
        return item == null ? new ItemStack() : new ItemStack(item, 1);
    }

    public void EquipItem(ItemStack _itemStack)
    {
        this.Equipment.SetSlotItem((int)((ItemClassArmor)_itemStack.itemValue.ItemClass).EquipSlot, _itemStack.itemValue);
    }
}

public class XUiM_PlayerInventory
{
    private readonly EntityAlive player;

    public XUiM_PlayerInventory(EntityAlive _player)
    {
        this.player = _player;
    }

    /// <summary>
    /// Puts a copy of the stack on the player where its preferred slot is free, as the game does,
    /// else into the first free backpack slot; false when the backpack is full.
    /// </summary>
    public bool AddItem(ItemStack _itemStack)
    {
        ItemStack stack = _itemStack.Clone();
        int slot = this.player.equipment.PreferredItemSlot(stack);
        if (slot >= 0 && slot < (int)EquipmentSlots.Count && this.player.equipment.GetSlotItem(slot) == null)
        {
            this.player.equipment.SetSlotItem(slot, stack.itemValue);
            return true;
        }
        int free = Array.FindIndex(this.player.bag, s => s.IsEmpty());
        if (free < 0)
        {
            return false;
        }
        this.player.bag[free] = stack;
        return true;
    }

    public bool AddItemToPreferredToolbeltSlot(ItemStack _itemStack, int _slot)
    {
        if (!this.player.inventory.toolbelt[_slot].IsEmpty())
        {
            return this.AddItem(_itemStack);
        }
        this.player.inventory.toolbelt[_slot] = _itemStack.Clone();
        return true;
    }
}
