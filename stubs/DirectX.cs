// Stand-in for Managed Direct3D (namespace Microsoft.DirectX): it draws no geometry. The maths is
// real, handed on to System.Numerics, which uses the same row-vector layout.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Num = System.Numerics;

namespace Microsoft.DirectX
{
    public class DirectXException : Exception
    {
        public DirectXException(string message) : base(message) { }
    }

    public struct Matrix
    {
        internal Num.Matrix4x4 M;

        Matrix(Num.Matrix4x4 m) { M = m; }

        public static Matrix Translation(float x, float y, float z) { return new Matrix(Num.Matrix4x4.CreateTranslation(x, y, z)); }
        public static Matrix Scaling(float x, float y, float z) { return new Matrix(Num.Matrix4x4.CreateScale(x, y, z)); }
        public static Matrix RotationX(float angle) { return new Matrix(Num.Matrix4x4.CreateRotationX(angle)); }
        public static Matrix RotationY(float angle) { return new Matrix(Num.Matrix4x4.CreateRotationY(angle)); }
        public static Matrix RotationZ(float angle) { return new Matrix(Num.Matrix4x4.CreateRotationZ(angle)); }

        public static Matrix RotationYawPitchRoll(float yaw, float pitch, float roll)
        {
            return new Matrix(Num.Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        public static Matrix operator *(Matrix a, Matrix b) { return new Matrix(a.M * b.M); }

        // Left-handed view: the rows hold the camera's axes, z pointing from the eye at the target.
        public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
        {
            Num.Vector3 e = eye.V, z = Num.Vector3.Normalize(at.V - e);
            Num.Vector3 x = Num.Vector3.Normalize(Num.Vector3.Cross(up.V, z)), y = Num.Vector3.Cross(z, x);
            return new Matrix(new Num.Matrix4x4(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                -Num.Vector3.Dot(x, e), -Num.Vector3.Dot(y, e), -Num.Vector3.Dot(z, e), 1));
        }

        // Left-handed projection: depth znear..zfar maps to 0..1, and w takes the view depth.
        public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znear, float zfar)
        {
            float h = 1 / (float)Math.Tan(fieldOfViewY / 2), q = zfar / (zfar - znear);
            return new Matrix(new Num.Matrix4x4(h / aspectRatio, 0, 0, 0, 0, h, 0, 0, 0, 0, q, 1, 0, 0, -znear * q, 0));
        }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        internal Num.Vector3 V { get { return new Num.Vector3(X, Y, Z); } }

        static Vector3 From(Num.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return From(a.V + b.V); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return From(a.V - b.V); }
        public static Vector3 operator -(Vector3 a) { return From(-a.V); }
        public static Vector3 operator *(float s, Vector3 a) { return From(s * a.V); }
        public static Vector3 operator *(Vector3 a, float s) { return From(a.V * s); }

        // Transforms the point (w = 1) and projects it back by w.
        public void TransformCoordinate(Matrix m)
        {
            Num.Vector4 v = Num.Vector4.Transform(V, m.M);
            X = v.X / v.W;
            Y = v.Y / v.W;
            Z = v.Z / v.W;
        }
    }

    // A window on a buffer of fixed size; writing past its end fails.
    public class GraphicsStream : MemoryStream
    {
        public GraphicsStream(byte[] buffer, int offset, int count) : base(buffer, offset, count) { }

        // Copies the array's structs in as bytes.
        public void Write(Array data)
        {
            byte[] bytes = new byte[Marshal.SizeOf(data.GetType().GetElementType()) * data.Length];
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { Marshal.Copy(pin.AddrOfPinnedObject(), bytes, 0, bytes.Length); }
            finally { pin.Free(); }
            Write(bytes, 0, bytes.Length);
        }
    }
}
