using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MeshTK
{
    /// <summary>
    /// Merges child meshes into one mesh on the parent, grouping submeshes by material.
    /// </summary>
    public class CombineTools : ScriptableObject
    {

        public static void CombineChildren(GameObject parent)
        {
            List<Material> materials = new List<Material>();
            ArrayList combines = new ArrayList();
            
            // Also returns the parent's own MeshFilter if it has one.
            MeshFilter[] filterF = parent.GetComponentsInChildren<MeshFilter>();

            foreach (MeshFilter filter in filterF)
            {
                MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
                if (renderer != null)
                {
                    for (int s = 0; s < filter.sharedMesh.subMeshCount; s++)
                    {

                        // If there is no tris then we dont create a combine for it.
                        if (filter.sharedMesh.GetTriangles(s).Length == 0)
                            continue;

                        // Materials are matched by name, so different materials that share a name
                        // are treated as one. Null entries never match, nor does a submesh without a material slot.
                        int materialArrayIndex = materials.FindIndex(delegate (Material p) { return p != null && renderer.sharedMaterials.Length > s ? p.name == renderer.sharedMaterials[s].name : false; });
                        if (materialArrayIndex == -1)
                        {

                            // A submesh without a material slot gets a null material entry.
                            if (renderer.sharedMaterials.Length > s)
                            {
                                materials.Add(renderer.sharedMaterials[s]);
                            }
                            else
                            {
                                materials.Add(null);
                            }
                            materialArrayIndex = materials.Count - 1;
                        }


                        combines.Add(new ArrayList());

                        CombineInstance combine = new CombineInstance();
                        combine.transform = parent.transform.worldToLocalMatrix * filter.transform.localToWorldMatrix;
                        combine.subMeshIndex = s;
                        combine.mesh = filter.sharedMesh;

                        //Now add the mesh to our list of meshes to combine for this submesh.
                        (combines[materialArrayIndex] as ArrayList).Add(combine);
                    }
                }
                // Every object with a filter is deactivated, whether or not it has a renderer.
                filter.gameObject.SetActive(false);
            }

            //Find or add filter
            MeshFilter filterP = parent.GetComponent<MeshFilter>();
            if (!filterP) filterP = parent.AddComponent<MeshFilter>();
            Mesh[] meshes = new Mesh[materials.Count];
            CombineInstance[] combineInstances = new CombineInstance[materials.Count];
            //For each submesh
            for (int m = 0; m < materials.Count; m++)
            {
                CombineInstance[] combineInstanceArrays = (CombineInstance[])(combines[m] as ArrayList).ToArray(typeof(CombineInstance));
                meshes[m] = new Mesh();
                // First pass: each group is merged into one mesh, with mergeSubMeshes and
                // transforms both on.
                meshes[m].CombineMeshes(combineInstanceArrays, true, true);

                combineInstances[m] = new CombineInstance();
                combineInstances[m].mesh = meshes[m];
                combineInstances[m].subMeshIndex = 0;

            }
            filterP.sharedMesh = new Mesh();
            // Second pass: each group stays its own submesh, and transforms are skipped because
            // the first pass applied them.
            filterP.sharedMesh.CombineMeshes(combineInstances, false, false);
            foreach (Mesh oldMeshObj in meshes)
            {
                // Temporary meshes are freed after being copied. DestroyImmediate also works in
                // edit mode.
                oldMeshObj.Clear();
                DestroyImmediate(oldMeshObj);
            }

            //Find or add renderer
            MeshRenderer meshRendererP = parent.GetComponent<MeshRenderer>();
            if (!meshRendererP) meshRendererP = parent.AddComponent<MeshRenderer>();

            //Assign materials
            // Material m renders submesh m, so this order must match the order of the combine
            // list.
            meshRendererP.materials = materials.ToArray();
            // The parent can be among the deactivated objects above when it has a filter, so it is
            // re-activated here.
            parent.SetActive(true);
        }
    }
}
