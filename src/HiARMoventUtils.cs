using UnityEngine;

public static class HiARMoventUtils
{
    /// <summary>
    /// Places the transform at the world pose the matrix gives: position, rotation and scale.
    /// </summary>
    public static void FromMatrix4x4(Transform transform, Matrix4x4 matrix)
    {
        transform.position = MathFunctions.PositionFromMatrix(matrix);
        transform.rotation = MathFunctions.QuaternionFromMatrix(matrix);
        transform.localScale = new Vector3(matrix.GetColumn(0).magnitude, matrix.GetColumn(1).magnitude, matrix.GetColumn(2).magnitude);
    }
}
