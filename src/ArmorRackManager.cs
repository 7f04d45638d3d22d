/*
 * Keeps the rack's displayed armor in step with the items stored in its secure loot container.
 * DelayedStart must run first: it builds the body-mesh table, finds the ArmorPrefabs parent and
 * sets init, and until then UpdateRack and Update return at once. UpdateRack rebuilds
 * ItemDictionary from the container and shows each stored piece, either by re-showing a slot part
 * of a prefab already under ArmorPrefabs or by loading one through DelayedInstantiate; it then
 * hides any body mesh the piece excludes. Update recomputes isValid each frame from what the local
 * player aims at, and BlockArmorRack reads ItemDictionary and isValid to choose its prompts and
 * commands.
 */
using System.Collections;
using System.Collections.Generic;
using Platform;
using UnityEngine;

/// <summary>
/// Attached by BlockArmorRack to the block's model GameObject, which must have an ArmorPrefabs
/// child and a Model child holding meshHead, meshBody, meshHands and meshFeet.
/// </summary>
public class ArmorRackManager : MonoBehaviour
{
    /// <summary>
    /// Loads, cleans and parents one armor prefab, then shows only its child named slotName. It
    /// never yields before the final yield break, so StartCoroutine runs all of it at once, before
    /// UpdateRack moves on to the next stack.
    /// </summary>
    public IEnumerator DelayedInstantiate(ItemClass item, string slotName)
    {
        string PrefabName = item.SDCSData.PrefabName;
        // Helmets take their prefab from the item whose name has Helmet replaced by Outfit, e.g.
        // an item named xHelmet uses the SDCS.Prefab property of xOutfit, so a helmet and its
        // outfit share one model.
        if (item.Name.Contains("Helmet"))
        {
            PrefabName = ItemClass.GetItem(item.Name.Replace("Helmet", "Outfit")).ItemClass.Properties.GetString("SDCS.Prefab");
        }
        // An item with no prefab name loads nothing and the rack stays as it was.
        if (!string.IsNullOrEmpty(PrefabName))
        {
            // The {sex} placeholder is filled from the block's IsMale property, read in
            // DelayedStart.
            if (PrefabName.Contains("{sex}"))
                PrefabName = PrefabName.Replace("{sex}", this.isMale ? "Male" : "Female");

            GameObject _gameObject = Object.Instantiate(DataLoader.LoadAsset<GameObject>(PrefabName, false));
            // Dropping the (Clone) suffix and lowering the name lets it match the lowered file
            // name UpdateRack passes to ArmorPrefabs.Find; without a match, each update would
            // start another load of the same prefab.
            _gameObject.name = _gameObject.name.Replace("(Clone)", "");
            _gameObject.name = _gameObject.name.ToLower();

            _gameObject.transform.parent = this.ArmorPrefabs;
            _gameObject.transform.SetLocalPositionAndRotation(_gameObject.transform.parent.localPosition, _gameObject.transform.parent.localRotation);

            // Fixed bone offsets for prefabs whose name contains assassin; FindDeepChild searches
            // the whole hierarchy for the Hips, LeftFoot and RightFoot bones.
            if (_gameObject.name.ContainsCaseInsensitive("assassin"))
            {
                GameUtils.FindDeepChild(_gameObject.transform, "Hips").localPosition = new Vector3(0f, 0.938f, -0.028f);
                GameUtils.FindDeepChild(_gameObject.transform, "LeftFoot").localPosition = new Vector3(-0.001f, -0.431f, 0f);
                GameUtils.FindDeepChild(_gameObject.transform, "RightFoot").localPosition = new Vector3(0.001f, -0.431f, 0f);
            }

            // Transform.Find with a plain name only searches direct children, so this expects head
            // to sit right under the prefab root.
            if (_gameObject.name.ContainsCaseInsensitive("preacher"))
            {
                _gameObject.transform.Find("head").localPosition = new Vector3(0f, 1.6511f, -0.0232f);
            }

            // CleanPrefab hides every slot part, so the next line turns back on only the part this
            // item fills.
            ModUtils.CleanPrefab(_gameObject.transform, this.lootContainer);
            _gameObject.transform.Find(slotName).gameObject.SetActive(true);
        }
        yield break;
    }

    /// <summary>
    /// Reads the rack's setup from the block and the model hierarchy, then sets init. UpdateRack
    /// and Update return early until init is true, so refreshes that arrive before this has run
    /// draw nothing.
    /// </summary>
    public IEnumerator DelayedStart(TileEntity _te)
    {
        this.isMale = lootContainer.blockValue.Block.Properties.GetBool("IsMale");
        // Created here so later lookups on it do not meet null; GetActivationText restarts this
        // coroutine while it is still null.
        this.ItemDictionary = new Dictionary<string, ItemStack>();
        this.ArmorPrefabs = base.transform.Find("ArmorPrefabs");
        // A fresh table is made before the Add calls, so running this coroutine a second time does
        // not throw on duplicate keys.
        this.bodyMeshes = new Dictionary<string, Transform>();
        // The keys Head, Body, Hands and Feet are the ones EnableBodyMeshes and MaskMeshes index.
        this.bodyMeshes.Add("Head", base.transform.Find("Model").Find("meshHead"));
        this.bodyMeshes.Add("Body", base.transform.Find("Model").Find("meshBody"));
        this.bodyMeshes.Add("Hands", base.transform.Find("Model").Find("meshHands"));
        this.bodyMeshes.Add("Feet", base.transform.Find("Model").Find("meshFeet"));
        this.init = true;
        _te.SetModified();
        yield break;
    }

    /// <summary>
    /// Rebuilds the display from scratch: everything is reset to bare body meshes with slot parts
    /// hidden, then each non-empty stack in the container shows its piece. The NotifyListeners
    /// patch calls this whenever the rack's container notifies its listeners.
    /// </summary>
    public void UpdateRack()
    {
        if (!this.init)
        {
            return;
        }
        this.EnableBodyMeshes();
        // Replaced on each rebuild, so a stack that left the container also leaves the dictionary.
        this.ItemDictionary = new Dictionary<string, ItemStack>();
        for (int i = 0; i < this.lootContainer.items.Length; i++)
        {
            ItemStack itemStack = this.lootContainer.items[i];
            if (itemStack != null && !itemStack.IsEmpty())
            {
                ItemClassArmor itemClassArmor = itemStack.itemValue.ItemClass as ItemClassArmor;
                // A cosmetic mod naming a BaseSDCS item replaces the armor class used for display;
                // with several such mods, the last one wins. A stack that is not armor and has no
                // such mod, or whose BaseSDCS class is not armor, ends with a null class and is
                // skipped.
                foreach (ItemValue itemValue in itemStack.itemValue.CosmeticMods)
                {
                    if (itemValue != null && itemValue.ItemClass != null && itemValue.ItemClass.Properties != null && itemValue.ItemClass.Properties.Contains("BaseSDCS"))
                    {
                        itemClassArmor = (ItemClass.GetItemClass(itemValue.ItemClass.Properties.GetString("BaseSDCS")) as ItemClassArmor);
                    }
                }
                if (itemClassArmor != null)
                {
                    string prefabName = itemClassArmor.Properties.GetString("SDCS.Prefab");
                    if (itemClassArmor.Name.Contains("Helmet"))
                    {
                        prefabName = ItemClass.GetItem(itemClassArmor.Name.Replace("Helmet", "Outfit")).ItemClass.Properties.GetString("SDCS.Prefab");
                    }
                    if (prefabName.Contains("{sex}"))
                    {
                        prefabName = prefabName.Replace("{sex}", this.isMale ? "male" : "female");
                    }
                    EquipmentSlots equipSlot = itemClassArmor.EquipSlot;
                    string slotName = "";
                    string colliderName = "";
                    // Only Head, Chest, Hands and Feet get a collider and slot name; any other
                    // slot leaves both empty. E.g. a Chest item is recorded under ChestCollider
                    // and shows the body child of its prefab.
                    switch (equipSlot)
                    {
                        case EquipmentSlots.Head:
                            colliderName = "HeadCollider";
                            slotName = "head";
                            break;
                        case EquipmentSlots.Chest:
                            colliderName = "ChestCollider";
                            slotName = "body";
                            break;
                        case EquipmentSlots.Hands:
                            colliderName = "HandsCollider";
                            slotName = "hands";
                            break;
                        case EquipmentSlots.Feet:
                            colliderName = "FeetCollider";
                            slotName = "feet";
                            break;
                        default:
                            break;
                    }
                    // Reduces the prefab path to its lowered file name, the name
                    // DelayedInstantiate gives the instance: res.unity3d?Parts/ArmorBody loses
                    // everything through the last ? to give Parts/ArmorBody, then through the last
                    // / to give ArmorBody, and becomes armorbody.
                    if (prefabName.Contains("?"))
                    {
                        prefabName = prefabName.Substring(prefabName.LastIndexOf('?') + 1);
                    }
                    if (prefabName.Contains("/"))
                    {
                        prefabName = prefabName.Substring(prefabName.LastIndexOf('/') + 1);
                    }
                    prefabName = prefabName.ToLower();
                    // A loaded prefab is reused by showing one more slot part, so a helmet and its
                    // outfit end up as two visible parts of the same instance.
                    Transform armorModel = this.ArmorPrefabs.Find(prefabName);
                    if (!armorModel)
                    {
                        base.StartCoroutine(DelayedInstantiate(itemClassArmor, slotName));
                    }
                    else
                    {
                        armorModel.Find(slotName).gameObject.SetActive(true);
                    }
                    this.MaskMeshes(itemClassArmor, slotName);
                    // When two stacks map to the same collider, the first one in container order
                    // keeps the entry, and the block's wear and take commands act on that one.
                    if (!this.ItemDictionary.ContainsKey(colliderName))
                    {
                        this.ItemDictionary.Add(colliderName, itemStack);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets the display to its bare state before UpdateRack shows items again: slot parts are
    /// hidden, renderers with a lambert1 material are kept from drawing, and all four body meshes
    /// are shown for MaskMeshes to hide again.
    /// </summary>
    public void EnableBodyMeshes()
    {
        foreach (Renderer renderer in this.ArmorPrefabs.GetComponentsInChildren<Renderer>())
        {
            string material_name = renderer.material.name;
            if (material_name.ContainsCaseInsensitive("lambert1"))
            {
                renderer.forceRenderingOff = true;
            }
            // A slot part may be the renderer itself or its parent, so both names are checked
            // against ModUtils.equipSlots.
            if (ModUtils.equipSlots.Contains(renderer.name))
            {
                renderer.gameObject.SetActive(false);
            }
            if (ModUtils.equipSlots.Contains(renderer.transform.parent.name))
            {
                renderer.transform.parent.gameObject.SetActive(false);
            }
        }
        this.bodyMeshes["Head"].gameObject.SetActive(true);
        this.bodyMeshes["Body"].gameObject.SetActive(true);
        this.bodyMeshes["Hands"].gameObject.SetActive(true);
        this.bodyMeshes["Feet"].gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the body mesh under a slot only when the item's SDCS.Excludes equals that slot name
    /// exactly, e.g. a chest piece with SDCS.Excludes set to body hides meshBody. Any other value
    /// leaves the mesh shown, and an empty or unknown slot changes nothing.
    /// </summary>
    public void MaskMeshes(ItemClass item, string slot)
    {
        switch (slot)
        {
            case "head":
                this.bodyMeshes["Head"].gameObject.SetActive(item.Properties.GetString("SDCS.Excludes") != "head");
                break;
            case "body":
                this.bodyMeshes["Body"].gameObject.SetActive(item.Properties.GetString("SDCS.Excludes") != "body");
                break;
            case "hands":
                this.bodyMeshes["Hands"].gameObject.SetActive(item.Properties.GetString("SDCS.Excludes") != "hands");
                break;
            case "feet":
                this.bodyMeshes["Feet"].gameObject.SetActive(item.Properties.GetString("SDCS.Excludes") != "feet");
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Each frame sets isValid, which the block uses to offer placing a piece. It is true only when
    /// the local player owns the rack or is on the owner's ACL, has equipment slots, and aims at a
    /// free slot collider within the block's activation distance.
    /// </summary>
    public void Update()
    {
        if (!this.init)
        {
            return;
        }
        EntityPlayerLocal primaryPlayer = GameManager.Instance.World.GetPrimaryPlayer();
        if (primaryPlayer != null)
        {
            PlatformUserIdentifierAbs internalLocalUserIdentifier = PlatformManager.InternalLocalUserIdentifier;
            PersistentPlayerData playerData = primaryPlayer.world.GetGameManager().GetPersistentPlayerList().GetPlayerData(this.lootContainer.GetOwner());
            bool isOwner = this.lootContainer.LocalPlayerIsOwner();
            bool isAllowed = !isOwner && playerData != null && playerData.ACL != null && playerData.ACL.Contains(internalLocalUserIdentifier);
            if (!isOwner && !isAllowed)
            {
                return;
            }
            WorldRayHitInfo hitInfo = primaryPlayer.HitInfo;
            if (primaryPlayer.equipment.GetItems().Length == 0)
            {
                this.isValid = false;
            } else if (!hitInfo.bHitValid || hitInfo.hitCollider == null)
            {
                this.isValid = false;
            } else if (hitInfo.hit.distanceSq > this.lootContainer.blockValue.Block.GetActivationDistanceSq())
            {
                this.isValid = false;
            } else if (!this.validColliders.Contains(hitInfo.hitCollider.gameObject.transform.name))
            {
                this.isValid = false;
            } else if (this.ItemDictionary.ContainsKey(hitInfo.hitCollider.gameObject.transform.name))
            {
                this.isValid = false;
            } else
                this.isValid = true;
        }

    }

    /// <summary>
    /// Collider names the player must aim at; they match the keys UpdateRack stores in
    /// ItemDictionary.
    /// </summary>
    private List<string> validColliders = new List<string>
    {
        "HeadCollider",
        "ChestCollider",
        "HandsCollider",
        "FeetCollider"
    };

    private Dictionary<string, Transform> bodyMeshes = new Dictionary<string, Transform>();

    /// <summary>
    /// Set by BlockArmorRack before it starts DelayedStart, which reads the block's IsMale property
    /// through it.
    /// </summary>
    public TileEntitySecureLootContainer lootContainer;

    /// <summary>
    /// Collider name to the container's own ItemStack shown there; null until DelayedStart runs.
    /// </summary>
    public Dictionary<string, ItemStack> ItemDictionary;

    public bool isValid;

    public bool isMale;

    public Transform ArmorPrefabs;

    public bool init;
}
