/*
 * Swaps one material slot on a car body's mesh for a material picked by name from a configured
 * list. Update re-resolves the body and its MeshRenderer from a fixed child path every frame, and
 * ApplyMaterialByName writes into the renderer found by the latest Update, so it does nothing
 * until at least one frame has run.
 */
using UnityEngine;

public class CarEditor : MonoBehaviour
{
    [Header("Part To Change")]
    public GameObject body;

    [Header("Available Materials")]
    [SerializeField] private Material[] availableMaterials = new Material[10];

    [Header("Renderer Material Slot")]
    [SerializeField] private int materialIndex;

    private MeshRenderer bodyRenderer;

    void Update()
    {
        // Walks four levels down through first children every frame; that whole chain of children
        // must exist under this object.
        body = transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject;

        if (body != null)
        {
            bodyRenderer = body.GetComponent<MeshRenderer>();
        }
    }

    public void ApplyMaterialByName(string materialName)
    {
        if (bodyRenderer == null || availableMaterials == null || availableMaterials.Length == 0)
        {
            return;
        }

        Material chosenMaterial = null;

        for (int i = 0; i < availableMaterials.Length; i++)
        {
            Material mat = availableMaterials[i];

            if (mat == null)
            {
                continue;
            }

            // The first match wins, so duplicate names resolve to the earlier entry in the list.
            if (mat.name == materialName)
            {
                chosenMaterial = mat;
                break;
            }
        }

        if (chosenMaterial == null)
        {
            return;
        }

        // sharedMaterials hands back a copy of the array, so the edited array must be assigned
        // back below for the change to show.
        Material[] mats = bodyRenderer.sharedMaterials;

        if (mats == null || mats.Length == 0)
        {
            return;
        }

        // materialIndex picks the renderer slot to replace; an out-of-range value leaves the
        // renderer untouched.
        if (materialIndex < 0 || materialIndex >= mats.Length)
        {
            return;
        }

        mats[materialIndex] = chosenMaterial;
        bodyRenderer.sharedMaterials = mats;
    }
}
