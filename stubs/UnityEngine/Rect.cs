// Stand-in for the engine's UnityEngine.Rect (maths type).
namespace UnityEngine
{
    public struct Rect
    {
        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The edge properties xMin, yMin, xMax and yMax are read-only in this stub, while Unity's
        /// setters move that one edge and change width or height to match.
        /// </summary>
        public float xMin
        {
            get { return x; }
        }

        public float yMin
        {
            get { return y; }
        }

        public float xMax
        {
            get { return x + width; }
        }

        public float yMax
        {
            get { return y + height; }
        }

        public Vector2 min
        {
            get { return new Vector2(xMin, yMin); }
        }

        public Vector2 max
        {
            get { return new Vector2(xMax, yMax); }
        }

        public Vector2 size
        {
            get { return new Vector2(width, height); }
        }

        public Vector2 center
        {
            get { return new Vector2(x + width / 2f, y + height / 2f); }
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public override string ToString()
        {
            return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }
}
