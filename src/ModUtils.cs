/*
 * Shared helpers and static state for the armor racks. CleanPrefab turns an instantiated armor
 * prefab into a static display piece: it removes hinge joints and all other components except
 * transforms, renderers, mesh filters and animators, clears animator controllers, swaps player
 * skin materials for the rack's material, and hides each slot part. GetEquipmentSlot maps the four
 * rack collider names to equipment slots and returns EquipmentSlots.Count for any other name.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ModUtils
{
    public static GameObject ArmorPrefabs;
    /// <summary>
    /// Loaded when the class is first used; CleanPrefab copies it for each material it replaces and
    /// never edits it directly.
    /// </summary>
    public static Material SkinMaterial = DataLoader.LoadAsset<Material>("#@modfolder(Alter_ArmorRacks):Resources/armorRacks.unity3d?scuffed-plastic5-alb", false);

    /// <summary>
    /// Child names of the slot parts inside armor prefabs. CleanPrefab and EnableBodyMeshes hide
    /// objects with these names, so a later SetActive on one name shows a single slot.
    /// </summary>
    public static List<string> equipSlots = new List<string>
    {
        "head",
        "body",
        "hands",
        "feet"
    };
    public static List<string> armorPrefabsMaleList = new List<string>();
    public static List<string> armorPrefabsFemaleList = new List<string>();
    public static void CleanPrefab(Transform prefab, TileEntitySecureLootContainer parent)
    {
        // Joints require a Rigidbody, so they are destroyed first; otherwise destroying the
        // Rigidbody in the pass below would be refused while a joint still needs it.
        HingeJoint[] componentsInChildren = prefab.GetComponentsInChildren<HingeJoint>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            UnityEngine.Object.DestroyImmediate(componentsInChildren[i]);
        }
        Component[] componentsInChildren2 = prefab.GetComponentsInChildren<Component>();
        for (int j = 0; j < componentsInChildren2.Length; j++)
        {
            if (!(componentsInChildren2[j] is Transform) && !(componentsInChildren2[j] is Renderer) && !(componentsInChildren2[j] is MeshFilter))
            {
                Animator animator = componentsInChildren2[j] as Animator;
                if (animator != null)
                {
                    animator.runtimeAnimatorController = null;
                }
                else
                {
                    UnityEngine.Object.DestroyImmediate(componentsInChildren2[j]);
                }
            }
        }
        foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>())
        {
            Material[] materials = null;
            // renderer.materials returns a copy, so the array is fetched only when a player
            // material is found, edited by index and assigned back after the loop.
            for (int i = 0; i < renderer.materials.Length; i++)
            {
                string name = renderer.materials[i].name;
                if (name.ContainsCaseInsensitive("player"))
                {
                    if(materials == null)
                    {
                        materials = renderer.materials;                       
                    }
                    // Player skin materials are swapped for a copy of the rack's material, tinted
                    // when the block defines TintColor, so one rack's tint stays on that rack.
                    materials[i] = new Material(SkinMaterial);

                    if (parent.blockValue.Block.Properties.Contains("TintColor"))
                    {
                        Color color = parent.blockValue.Block.tintColor;
                        materials[i].SetColor("_Color", color);
                        materials[i].SetColor("TintColor", color);
                        materials[i].SetVector("TintColor", color);
                    }
                }
                // A lambert1 material hides the whole renderer object and ends the scan of its
                // other materials.
                if (name.ContainsCaseInsensitive("lambert1"))
                {
                    renderer.gameObject.SetActive(false);
                    break;
                }
            }
            if (materials != null)
            {
                renderer.materials = materials;
            }
            if (equipSlots.Contains(renderer.name))
            {
                renderer.gameObject.SetActive(false);
            }
            if (equipSlots.Contains(renderer.transform.parent.name))
            {
                renderer.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Used by OnBlockActivated and GetBlockActivationCommands; GetActivationText repeats the same
    /// mapping inline.
    /// </summary>
    public static EquipmentSlots GetEquipmentSlot(WorldRayHitInfo hitInfo)
    {
        EquipmentSlots result = EquipmentSlots.Count;
        switch (hitInfo.hitCollider.name)
        {
            case "HeadCollider":
                result = EquipmentSlots.Head;
                break;
            case "ChestCollider":
                result = EquipmentSlots.Chest;
                break;
            case "FeetCollider":
                result = EquipmentSlots.Feet;
                break;
            case "HandsCollider":
                result = EquipmentSlots.Hands;
                break;
        }
        return result;
    }
}
