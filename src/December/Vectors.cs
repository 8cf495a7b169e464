/*
 * Two- and three-component vectors of Number64 that also act as script values, plus a 3x3 rotation
 * built from an axis and an angle in degrees. Arithmetic stays in doubles, while the conversions
 * to Unity's Vector2 and Vector3 narrow each component to float. Vector3N64 * MatrixN64 hands the
 * work to MatrixN64.Apply, which rounds each component of the result. As script values, vectors
 * read as number 0 and as true, print as "x,y" or "x,y,z", and give a group of their components.
 */
using System;
using UnityEngine;

namespace December
{
    public struct Vector2N64 : IMemory
    {
        public Number64 X { get; }
        public Number64 Y { get; }
        public Vector2N64(Number64 x, Number64 y) { X = x; Y = y; }
        public static Vector2N64 Zero => new Vector2N64(0, 0);

        /// <summary>
        /// The square root of the dot product with itself: (3,4) gives √25 = 5.
        /// </summary>
        public Number64 Length() => Number64.Sqrt(Dot(this, this));
        /// <summary>
        /// A zero-length vector comes back unchanged; dividing it by 0 would make every component
        /// NaN.
        /// </summary>
        public Vector2N64 Normalize() { var l = Length(); return l == 0 ? this : this / l; }
        /// <summary>
        /// The z part of the 3D cross product, a signed area: (1,0)×(0,1) is 1, and swapping the
        /// two operands gives -1.
        /// </summary>
        public static Number64 Cross(Vector2N64 a, Vector2N64 b) => a.X * b.Y - a.Y * b.X;
        public static Number64 Dot(Vector2N64 a, Vector2N64 b) => a.X * b.X + a.Y * b.Y;

        public static Vector2N64 operator +(Vector2N64 a, Vector2N64 b) => new Vector2N64(a.X + b.X, a.Y + b.Y);
        public static Vector2N64 operator -(Vector2N64 a, Vector2N64 b) => new Vector2N64(a.X - b.X, a.Y - b.Y);
        // Exact matches for the mixed forms, which would otherwise be ambiguous between the Vector2 and the Vector2N64 operators.
        public static Vector2N64 operator +(Vector2 a, Vector2N64 b) => (Vector2N64)a + b;
        public static Vector2N64 operator -(Vector2N64 a, Vector2 b) => a - (Vector2N64)b;
        public static Vector2N64 operator -(Vector2N64 a) => new Vector2N64(-a.X, -a.Y);
        public static Vector2N64 operator *(Vector2N64 a, Number64 b) => new Vector2N64(a.X * b, a.Y * b);
        public static Vector2N64 operator /(Vector2N64 a, Number64 b) => new Vector2N64(a.X / b, a.Y / b);
        /// <summary>Complex product: (x1 + y1 i)(x2 + y2 i).</summary>
        public static Vector2N64 operator *(Vector2N64 a, Vector2N64 b) => new Vector2N64(a.X * b.X - a.Y * b.Y, a.X * b.Y + a.Y * b.X);
        public static bool operator ==(Vector2N64 a, Vector2N64 b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2N64 a, Vector2N64 b) => !(a == b);
        public override bool Equals(object obj) => obj is Vector2N64 v && v == this;
        /// <summary>
        /// Number64 hashes 0 and -0 alike, so vectors that == treats as equal also hash alike.
        /// </summary>
        public override int GetHashCode() => X.GetHashCode() * 31 + Y.GetHashCode();
        public static implicit operator Vector2(Vector2N64 v) => new Vector2((float)v.X, (float)v.Y);
        /// <summary>
        /// This goes through Number64's float conversion, which reads the float's round-trip text,
        /// so 0.1f becomes 0.1 and not 0.100000001490116.
        /// </summary>
        public static implicit operator Vector2N64(Vector2 v) => new Vector2N64(v.x, v.y);

        /// <summary>
        /// A vector reads as number 0, and as true even when it is the zero vector.
        /// </summary>
        public Number64 AsNumber => Number64.Zero;
        public string AsString => X + "," + Y;
        public MGroup AsGroup => new MGroup(X, Y);
        public bool AsBoolean => true;
        public IMemory Clone() => this;
        public string Serialize() => "(e)";
        public override string ToString() => AsString;
    }

    public struct Vector3N64 : IMemory
    {
        public Number64 X { get; }
        public Number64 Y { get; }
        public Number64 Z { get; }
        public Vector3N64(Number64 x, Number64 y, Number64 z) { X = x; Y = y; Z = z; }
        // Unity's axes: y up, z forward, x right.
        public static Vector3N64 Up => new Vector3N64(0, 1, 0);
        public static Vector3N64 Down => new Vector3N64(0, -1, 0);
        public static Vector3N64 Forward => new Vector3N64(0, 0, 1);
        public static Vector3N64 Backward => new Vector3N64(0, 0, -1);
        public static Vector3N64 Left => new Vector3N64(-1, 0, 0);
        public static Vector3N64 Right => new Vector3N64(1, 0, 0);

        public Number64 Length() => Number64.Sqrt(Dot(this, this));
        public Vector3N64 Normalize() { var l = Length(); return l == 0 ? this : this / l; }
        /// <summary>
        /// The right-handed formula: Right×Up = (0·0−0·1, 0·0−1·0, 1·1−0·0) = (0,0,1), which is
        /// Forward.
        /// </summary>
        public static Vector3N64 Cross(Vector3N64 a, Vector3N64 b) =>
            new Vector3N64(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static Number64 Dot(Vector3N64 a, Vector3N64 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3N64 operator +(Vector3N64 a, Vector3N64 b) => new Vector3N64(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3N64 operator -(Vector3N64 a, Vector3N64 b) => new Vector3N64(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3N64 operator -(Vector3N64 a) => new Vector3N64(-a.X, -a.Y, -a.Z);
        public static Vector3N64 operator *(Vector3N64 a, Number64 b) => new Vector3N64(a.X * b, a.Y * b, a.Z * b);
        public static Vector3N64 operator /(Vector3N64 a, Number64 b) => new Vector3N64(a.X / b, a.Y / b, a.Z / b);
        /// <summary>The vector turned by the rotation m.</summary>
        public static Vector3N64 operator *(Vector3N64 a, MatrixN64 m) => m.Apply(a);
        public static bool operator ==(Vector3N64 a, Vector3N64 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3N64 a, Vector3N64 b) => !(a == b);
        public override bool Equals(object obj) => obj is Vector3N64 v && v == this;
        public override int GetHashCode() => (X.GetHashCode() * 31 + Y.GetHashCode()) * 31 + Z.GetHashCode();
        public static implicit operator Vector3(Vector3N64 v) => new Vector3((float)v.X, (float)v.Y, (float)v.Z);
        /// <summary>
        /// Unlike the 2D form, this is explicit, but each component still passes through the
        /// float-text conversion.
        /// </summary>
        public static explicit operator Vector3N64(Vector3 v) => new Vector3N64(v.x, v.y, v.z);

        public Number64 AsNumber => Number64.Zero;
        public string AsString => X + "," + Y + "," + Z;
        public MGroup AsGroup => new MGroup(X, Y, Z);
        public bool AsBoolean => true;
        public IMemory Clone() => this;
        public string Serialize() => "(e)";
        public override string ToString() => AsString;
    }

    /// <summary>A 3x3 rotation.</summary>
    public class MatrixN64
    {
        /// <summary>
        /// Row-major: m[i, j] is row i, column j, and Apply multiplies rows by the column vector.
        /// </summary>
        private readonly double[,] m = new double[3, 3];

        /// <summary>Rotation by angle degrees about axis (the direction Unity's Quaternion.AngleAxis turns).</summary>
        public static MatrixN64 RotationAxis(Vector3N64 axis, Number64 angle)
        {
            // The axis is normalized so that its length does not scale the result.
            var k = axis.Normalize();
            double x = k.X.Double, y = k.Y.Double, z = k.Z.Double, a = angle.Double * Math.PI / 180;
            double c = Math.Cos(a), s = Math.Sin(a), t = 1 - c;
            var r = new MatrixN64();
            // Rodrigues' rotation matrix, cI + s[k]× + t·kkᵀ, in row order; with axis Up at 90°,
            // c≈0, s=1 and t=1 give the rows (0,0,1), (0,1,0), (-1,0,0).
            double[] v = { t * x * x + c, t * x * y - s * z, t * x * z + s * y,
                           t * x * y + s * z, t * y * y + c, t * y * z - s * x,
                           t * x * z - s * y, t * y * z + s * x, t * z * z + c };
            // Index i fills row i/3 and column i%3, so v lists the matrix row by row.
            for (int i = 0; i < 9; i++) r.m[i / 3, i % 3] = v[i];
            return r;
        }
        internal Vector3N64 Apply(Vector3N64 p)
        {
            double[] q = { p.X.Double, p.Y.Double, p.Z.Double };
            // Rounding to 12 decimals removes the residue of cos(90°) ≈ 6e-17, so turning Forward
            // by the matrix above gives exactly (1,0,0).
            Number64 Row(int i) => Math.Round(m[i, 0] * q[0] + m[i, 1] * q[1] + m[i, 2] * q[2], 12);
            return new Vector3N64(Row(0), Row(1), Row(2));
        }
    }
}
