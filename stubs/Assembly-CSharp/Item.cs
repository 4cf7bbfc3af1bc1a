// Stand-in for the game's Assembly-CSharp (the game can't be had here): the item in the shop world.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// SetMesh fills only the renderers that are set and ignores the material list;
/// SmoothLerpToTransform jumps straight to the target's pose.
/// </summary>
public class Item : MonoBehaviour
{
    public EItemType m_ItemType;
    public float m_ItemContentFill;
    public float m_ItemVolume;
    public Vector3 m_ItemHandScaleOffset;
    public BoxCollider m_Collider;
    public MeshFilter m_MeshFilter;
    public MeshFilter m_MeshFilterSecondary;
    public MeshFilter m_OutlineMeshFilter;
    public MeshRenderer m_Mesh;
    public MeshRenderer m_MeshSecondary;
    public InteractableScanItem m_InteractableScanItem;

    public EItemType GetItemType() => m_ItemType;

    public void SetMesh(Mesh mesh, Material material, EItemType itemType, Mesh meshSecondary, Material materialSecondary, List<Material> materialList)
    {
        m_ItemType = itemType;
        if (m_MeshFilter) m_MeshFilter.mesh = mesh;
        if (m_OutlineMeshFilter) m_OutlineMeshFilter.mesh = mesh;
        if (m_Mesh) m_Mesh.material = material;
        if (m_MeshFilterSecondary) m_MeshFilterSecondary.mesh = meshSecondary;
        if (m_MeshSecondary) m_MeshSecondary.material = materialSecondary;
    }

    public void SmoothLerpToTransform(Transform targetTransform, Transform targetLookAt, bool ignoreUpright = false)
    {
        transform.position = targetTransform.position;
        transform.rotation = targetTransform.rotation;
    }
}
