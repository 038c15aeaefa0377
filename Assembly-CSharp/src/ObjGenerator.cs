/*
 * Writes the meshes found under the ObjToCreate roots into one Wavefront OBJ text file named
 * FileName. Start queues the roots and starts a coroutine that waits two seconds, then walks the
 * hierarchy breadth-first. Any object with children is replaced in the queue by those children.
 * Only childless objects are written, through MeshToFile and MeshToString, so a parent's own mesh
 * is not exported. The file is opened once and shared by every mesh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

public class ObjGenerator : MonoBehaviour
{
	public GameObject[] ObjToCreate;
	public string FileName = "Asia.obj";
	
	private Queue<GameObject> goQueue = new Queue<GameObject>();
	
	private void Start()
	{
		if(ObjToCreate != null)
		{
			foreach(GameObject go in ObjToCreate)
			{
				goQueue.Enqueue(go);
			}
			StartCoroutine(DoAllStaff());
		}
	}

	private IEnumerator DoAllStaff()
	{
		yield return new WaitForSeconds(2f);
		
		print("-------------------------------- start");
		// The using block closes the writer only after the whole queue is drained.
		using(StreamWriter sw = new StreamWriter(FileName))
		{
			while(goQueue.Count != 0)
			{
				GameObject go = goQueue.Dequeue();

				if(go.transform.childCount != 0)
				{
					Transform goTr = go.transform;
					for(int i = 0; i < goTr.childCount; i++)
					{
						goQueue.Enqueue(goTr.GetChild(i).gameObject);
					}
					print("-------------------------------- added to queue " + goTr.childCount);
				}
				else
				{
					MeshToFile(go.transform.position, go.GetComponent<MeshFilter>(), sw);
					print("-------------------------------- printed " + go.name);
				}
			}
		}

		print("-------------------------------- done!");
	}
	public string MeshToString(Vector3 pos, MeshFilter mf) 
    {
		Mesh m = mf.mesh;
		Material[] mats = mf.GetComponent<Renderer>().sharedMaterials;
		
        StringBuilder sb = new StringBuilder();

        sb.Append("g ").Append(mf.name).Append("\n");
        foreach(Vector3 v in m.vertices) 
        {
            // Only the object's world position is added, so rotation and scale are not baked into
            // the vertices.
            sb.Append(string.Format("v {0} {1} {2}\n", pos.x + v.x, pos.y + v.y, pos.z + v.z));
        }
        sb.Append("\n");
        foreach(Vector3 v in m.normals) 
        {
            sb.Append(string.Format("vn {0} {1} {2}\n",v.x,v.y,v.z));
        }
        sb.Append("\n");
        foreach(Vector3 v in m.uv) 
        {
            sb.Append(string.Format("vt {0} {1}\n",v.x,v.y));
        }
        for (int material=0; material < m.subMeshCount; material ++) {
            sb.Append("\n");
            // Submesh i is labelled with sharedMaterials[i].
            sb.Append("usemtl ").Append(mats[material].name).Append("\n");
            sb.Append("usemap ").Append(mats[material].name).Append("\n");
			
            int[] triangles = m.GetTriangles(material);
			
            for (int i=0;i<triangles.Length;i+=3) 
            {
                // OBJ indices start at 1, so 0 becomes 1. The same index is used for position, uv
                // and normal because Unity keeps those arrays parallel.
                sb.Append(string.Format("f {0}/{0}/{0} {1}/{1}/{1} {2}/{2}/{2}\n", 
                    triangles[i]+1, triangles[i+1]+1, triangles[i+2]+1));
            }
        }
        return sb.ToString();
    }

    public void MeshToFile(Vector3 pos, MeshFilter mf, StreamWriter sw) 
    {	
		if(mf != null)
		{
			sw.Write(MeshToString(pos, mf));
		}
    }
}
