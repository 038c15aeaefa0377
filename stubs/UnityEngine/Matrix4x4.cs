// Stand-in for the engine's UnityEngine.Matrix4x4 (affine matrix by columns, as Transform hands it out).
namespace UnityEngine
{
    public struct Matrix4x4
    {
        private readonly Vector4 _c0;
        private readonly Vector4 _c1;
        private readonly Vector4 _c2;
        private readonly Vector4 _c3;

        public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
        {
            _c0 = column0;
            _c1 = column1;
            _c2 = column2;
            _c3 = column3;
        }

        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            return new Vector3(
                _c0.x * point.x + _c1.x * point.y + _c2.x * point.z + _c3.x,
                _c0.y * point.x + _c1.y * point.y + _c2.y * point.z + _c3.y,
                _c0.z * point.x + _c1.z * point.y + _c2.z * point.z + _c3.z);
        }
    }
}
