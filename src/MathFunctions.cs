using UnityEngine;

/// <summary>
/// Conversions between the engine's column-major float[16] poses and Unity matrices.
/// </summary>
public static class MathFunctions
{
    public static Matrix4x4 MatrixFromFloatArray(float[] values)
    {
        Matrix4x4 m = new Matrix4x4();
        for (int i = 0; i < 16; i++)
            m[i] = values[i];
        return m;
    }

    public static float[] FloatArrayFormMatirx(Matrix4x4 m)
    {
        float[] values = new float[16];
        for (int i = 0; i < 16; i++)
            values[i] = m[i];
        return values;
    }

    public static Vector3 PositionFromMatrix(Matrix4x4 m)
    {
        Vector4 column = m.GetColumn(3);
        return new Vector3(column.x, column.y, column.z);
    }

    public static Quaternion QuaternionFromMatrix(Matrix4x4 m)
    {
        return Quaternion.LookRotation(m.GetColumn(2), m.GetColumn(1));
    }

    /// <summary>
    /// Flips the z axis: a right-handed pose becomes the left-handed pose Unity uses.
    /// </summary>
    public static Matrix4x4 LHMatrixFromRHMatrix(Matrix4x4 rhm)
    {
        Matrix4x4 flipZ = Matrix4x4.Scale(new Vector3(1, 1, -1));
        return flipZ * rhm * flipZ;
    }
}
