// Stand-in for the art of the mod's asset bundles, which is missing here: blank placeholders built in
// code, with the parts that the mod looks for. The host registers them with DataLoader.
using UnityEngine;

public static class Placeholders
{
    /// <summary>
    /// A rack: a "Model" with the four body meshes, "ArmorPrefabs" and a collider for each slot.
    /// </summary>
    public static GameObject Rack(string _name)
    {
        GameObject rack = new GameObject(_name);
        GameObject model = Child(rack, "Model");
        foreach (string mesh in new[] { "meshHead", "meshBody", "meshHands", "meshFeet" })
        {
            Child(model, mesh);
        }
        Child(rack, "ArmorPrefabs");
        foreach (string collider in new[] { "HeadCollider", "ChestCollider", "HandsCollider", "FeetCollider" })
        {
            Child(rack, collider).AddComponent<Collider>();
        }
        return rack;
    }

    /// <summary>
    /// An armor model: a part for each slot with a skin material, the bones Hips, LeftFoot and
    /// RightFoot, and an Animator and a HingeJoint as a worn model has.
    /// </summary>
    public static GameObject Armor(string _name)
    {
        GameObject armor = new GameObject(_name);
        armor.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        armor.AddComponent<HingeJoint>();
        foreach (string part in new[] { "head", "body", "hands", "feet" })
        {
            Child(armor, part).AddComponent<Renderer>().material = new Material("player_skin");
        }
        GameObject hips = Child(Child(armor, "Origin"), "Hips");
        Child(hips, "LeftFoot");
        Child(hips, "RightFoot");
        return armor;
    }

    private static GameObject Child(GameObject _parent, string _name)
    {
        GameObject child = new GameObject(_name);
        child.transform.parent = _parent.transform;
        return child;
    }
}
