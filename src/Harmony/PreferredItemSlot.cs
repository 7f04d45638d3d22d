/*
 * Harmony prefix on Equipment.PreferredItemSlot(ItemStack): a stack marked TakenFromRack = 1 gets
 * -1, its mark is reset, and the original method is skipped; otherwise the original runs.
 */
namespace Harmony
{
  using HarmonyLib;

  [HarmonyPatch(typeof(Equipment))]
  [HarmonyPatch("PreferredItemSlot")]
  [HarmonyPatch(new System.Type[] { typeof(ItemStack) })]
  public class PreferredItemSlot
  {
    public static bool Prefix(ItemStack _itemStack, ref int __result)
    {
      if (_itemStack.itemValue.HasMetadata("TakenFromRack"))
      {
        int taken = (int)_itemStack.itemValue.GetMetadata("TakenFromRack");
        if (taken == 1)
        {
          // Resetting to 0 makes the override apply once per marking, so later calls use the
          // normal slot choice.
          _itemStack.itemValue.SetMetadata("TakenFromRack", 0, "int");
          __result = -1;
          // Only an unspent mark skips the game's own slot choice.
          return false;
        }
      }

      return true;
    }
  }
}
