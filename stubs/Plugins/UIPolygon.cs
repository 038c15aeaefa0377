// Stand-in for Unity UI Extensions' UIPolygon: keeps the polygon it is asked to draw, as nothing is drawn.
namespace UnityEngine.UI.Extensions
{
    public class UIPolygon : MonoBehaviour
    {
        public UIPolygon slave;
        public int sides;
        public float[] VerticesDistances;

        public void DrawPolygon(int sides, float[] verticesDistances)
        {
            this.sides = sides;
            VerticesDistances = verticesDistances;
        }

        /// <summary>
        /// Nothing is drawn, so there is nothing to redraw.
        /// </summary>
        public void SetAllDirty()
        {
        }
    }
}
