/*
 * Recolours the vertices of a UI graphic from bottomColor at its lowest point to topColor at its
 * highest. Both ModifyMesh overloads pull the vertex stream, pass it through ModifyVertices and
 * write it back as triangles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Effects/Gradient")]
public class Gradient : BaseMeshEffect {

    [SerializeField]
    private Color32 topColor = Color.white;
    [SerializeField]
    private Color32 bottomColor = Color.black;

    /// <summary>
    /// Apply the gradient onto a set of vertices
    /// </summary>
    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
            return;

        List<UIVertex> vertices = new List<UIVertex>();
        vh.GetUIVertexStream(vertices);
        ModifyVertices(vertices);
        vh.AddUIVertexTriangleStream(vertices);
    }

    /// <summary>
    /// Apply the gradient onto a set of vertices.
    /// </summary>
    public override void ModifyMesh(Mesh mesh)
    {
        if (!IsActive())
            return;

        var verts = new List<UIVertex>();
        using (var vh = new VertexHelper(mesh))
        {
            vh.GetUIVertexStream(verts);
        }

        ModifyVertices(verts);
        
        // Rebuilds the mesh from the recoloured triangle stream.
        using (var vh2 = new VertexHelper())
        {
            vh2.AddUIVertexTriangleStream(verts);
            vh2.FillMesh(mesh);
        }

    }

    private void ModifyVertices(List<UIVertex> vertexList)
    {
        if (!IsActive())
            return;

        int count = vertexList.Count;
        if (count == 0)
            return;

        // Seeding both bounds with the first vertex lets each later vertex update only one of
        // them.
        float bottomY = vertexList[0].position.y;
        float topY = vertexList[0].position.y;

        for (int i = 1; i < count; i++)
        {
            float y = vertexList[i].position.y;
            if (y > topY)
                topY = y;
            else if (y < bottomY)
                bottomY = y;
        }

        // If every vertex has the same y, this height is zero.
        float uiElementHeight = (topY - bottomY);

        for (int i = 0; i < count; i++)
        {
            UIVertex uiVertex = vertexList[i];
            // With bottomY -10 and topY 30, a vertex at y 10 gets t = 0.5, halfway between the two
            // colours.
            uiVertex.color = Color32.Lerp(bottomColor, topColor, (uiVertex.position.y - bottomY) / uiElementHeight);
            vertexList[i] = uiVertex;
        }
    }

    /// <summary>
    /// Only the bottom colour can be changed from code. The top colour stays as serialized.
    /// </summary>
    public void SetBottomColor(Color newColor)
    {
        bottomColor = newColor;
    }
}
