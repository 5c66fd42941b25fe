// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Matrix: real math in XNA's conventions
// (row vectors, right-handed), handed on to System.Numerics.Matrix4x4 (same layout).
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Keeps XNA's sixteen fields in XNA's order so Unsafe.BitCast can reinterpret the struct as
    /// System.Numerics.Matrix4x4, whose math every operation uses. BitCast throws if the two sizes
    /// ever differ, so no field may be added.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Matrix : IEquatable<Matrix>
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public Matrix(float m11, float m12, float m13, float m14,
                      float m21, float m22, float m23, float m24,
                      float m31, float m32, float m33, float m34,
                      float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public static Matrix Identity => new Matrix(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f);

        public Vector3 Translation
        {
            get
            {
                return new Vector3(M41, M42, M43);
            }
            set
            {
                M41 = value.X;
                M42 = value.Y;
                M43 = value.Z;
            }
        }

        internal System.Numerics.Matrix4x4 ToNumerics() => Unsafe.BitCast<Matrix, System.Numerics.Matrix4x4>(this);
        internal static Matrix FromNumerics(System.Numerics.Matrix4x4 m) => Unsafe.BitCast<System.Numerics.Matrix4x4, Matrix>(m);

        public static Matrix CreateTranslation(Vector3 position)
        {
            return FromNumerics(System.Numerics.Matrix4x4.CreateTranslation(position.ToNumerics()));
        }

        public static Matrix CreateTranslation(float xPosition, float yPosition, float zPosition)
        {
            return FromNumerics(System.Numerics.Matrix4x4.CreateTranslation(xPosition, yPosition, zPosition));
        }

        public static Matrix CreateScale(float scale)
        {
            return FromNumerics(System.Numerics.Matrix4x4.CreateScale(scale));
        }

        public static Matrix CreateScale(float xScale, float yScale, float zScale)
        {
            return FromNumerics(System.Numerics.Matrix4x4.CreateScale(xScale, yScale, zScale));
        }

        public static Matrix CreateScale(Vector3 scales)
        {
            return FromNumerics(System.Numerics.Matrix4x4.CreateScale(scales.ToNumerics()));
        }

        public static Matrix CreateRotationX(float radians)
        {
            return FromNumerics(System.Numerics.Matrix4x4.CreateRotationX(radians));
        }

        public static Matrix CreateRotationY(float radians)
        {
            return FromNumerics(System.Numerics.Matrix4x4.CreateRotationY(radians));
        }

        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return FromNumerics(System.Numerics.Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        public static Matrix CreateFromQuaternion(Quaternion quaternion)
        {
            return FromNumerics(System.Numerics.Matrix4x4.CreateFromQuaternion(quaternion.ToNumerics()));
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return FromNumerics(System.Numerics.Matrix4x4.CreateLookAt(
                cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUpVector.ToNumerics()));
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio,
            float nearPlaneDistance, float farPlaneDistance)
        {
            return FromNumerics(System.Numerics.Matrix4x4.CreatePerspectiveFieldOfView(
                fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        }

        // A singular matrix gives NaNs, as XNA's division by a zero determinant does.
        public static Matrix Invert(Matrix matrix)
        {
            System.Numerics.Matrix4x4.Invert(matrix.ToNumerics(), out System.Numerics.Matrix4x4 result);
            return FromNumerics(result);
        }

        public bool Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
        {
            bool ok = System.Numerics.Matrix4x4.Decompose(ToNumerics(),
                out System.Numerics.Vector3 s, out System.Numerics.Quaternion r, out System.Numerics.Vector3 t);
            scale = Vector3.FromNumerics(s);
            rotation = Quaternion.FromNumerics(r);
            translation = Vector3.FromNumerics(t);
            return ok;
        }

        public static Matrix operator *(Matrix matrix1, Matrix matrix2)
        {
            return FromNumerics(matrix1.ToNumerics() * matrix2.ToNumerics());
        }

        public static bool operator ==(Matrix matrix1, Matrix matrix2) => matrix1.ToNumerics() == matrix2.ToNumerics();
        public static bool operator !=(Matrix matrix1, Matrix matrix2) => !(matrix1 == matrix2);

        public bool Equals(Matrix other) => this == other;
        public override bool Equals(object obj) => obj is Matrix m && this == m;
        public override int GetHashCode() => ToNumerics().GetHashCode();
    }
}
