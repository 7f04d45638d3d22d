/*
 * Registers the mod's Harmony patches and adds two postfixes. InitMod patches every
 * Harmony-attributed class in this assembly, which applies Init and NotifyListeners. The
 * ItemClass.Init postfix sorts each item's SDCS.Prefab value into the male and female prefab lists
 * in ModUtils, and the TileEntity.NotifyListeners postfix rebuilds a rack's display whenever its
 * container notifies its listeners.
 */
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;

namespace Harmony
{
    public class ArmorRacks : IModApi
    {
        public void InitMod(Mod _modInstance)
        {
            Log.Out(" Loading Patch: " + GetType().ToString());
            // The type name doubles as the Harmony id.
            var harmony = new HarmonyLib.Harmony(GetType().ToString());
            harmony.PatchAll(Assembly.GetExecutingAssembly());
        }
    }

    [HarmonyPatch(typeof(ItemClass))]
    [HarmonyPatch("Init")]
    public class Init
    {
        public static void Postfix(ItemClass __instance)
        {
            if (__instance.Properties.Values.ContainsKey("SDCS.Prefab"))
            {
                string SDCSPrefab = __instance.Properties.Values["SDCS.Prefab"];

                // A * placeholder yields both variants, e.g. Parts/Armor* adds Parts/Armormale to
                // the male list and Parts/Armorfemale to the female list.
                if (SDCSPrefab.Contains("*"))
                {
                    string maleVer = SDCSPrefab.Replace("*", "male");
                    string femaleVer = SDCSPrefab.Replace("*", "female");
                    if (!ModUtils.armorPrefabsMaleList.Contains(maleVer))
                    {
                        ModUtils.armorPrefabsMaleList.Add(maleVer);
                    }
                    if (!ModUtils.armorPrefabsFemaleList.Contains(femaleVer))
                    {
                        ModUtils.armorPrefabsFemaleList.Add(femaleVer);
                    }
                }
                else if (SDCSPrefab.ContainsCaseInsensitive("male") && !SDCSPrefab.ContainsCaseInsensitive("female"))
                {
                    if (!ModUtils.armorPrefabsMaleList.Contains(SDCSPrefab))
                    {
                        ModUtils.armorPrefabsMaleList.Add(SDCSPrefab);
                    }
                }
                else if (SDCSPrefab.ContainsCaseInsensitive("female"))
                {
                    if (!ModUtils.armorPrefabsFemaleList.Contains(SDCSPrefab))
                    {
                        ModUtils.armorPrefabsFemaleList.Add(SDCSPrefab);
                    }
                }
            }
        }
    }
    [HarmonyPatch(typeof(TileEntity))]
    [HarmonyPatch("NotifyListeners")]
    public class NotifyListeners
    {
        public static void Postfix(TileEntity __instance)
        {
            // Only containers whose block is an armor rack, whose model is loaded and whose
            // manager is attached get a refresh; all other tile entities pass through unchanged.
            if (__instance != null && __instance is TileEntitySecureLootContainer tileEntity)
            {
                if (tileEntity.blockValue.Block is BlockArmorRack)
                {
                    BlockEntityData blockEntity = __instance.chunk.GetBlockEntity(__instance.ToWorldPos());
                    if (blockEntity != null && blockEntity.transform)
                    {
                        ArmorRackManager armorRackManager = blockEntity.transform.GetComponent<ArmorRackManager>();

                        if (armorRackManager != null)
                        {
                            armorRackManager.UpdateRack();
                        }
                    }
                }
            }
        }
    
    }
}
