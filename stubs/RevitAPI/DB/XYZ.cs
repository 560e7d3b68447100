// Plain stand-in for Revit's API: a 3D point or vector with real vector maths.
using System;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ() : this(0, 0, 0)
        {
        }

        [JsonConstructor]
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);

        public XYZ Add(XYZ other) => new XYZ(X + other.X, Y + other.Y, Z + other.Z);

        public XYZ Subtract(XYZ other) => new XYZ(X - other.X, Y - other.Y, Z - other.Z);

        public XYZ Multiply(double value) => new XYZ(X * value, Y * value, Z * value);

        public XYZ Divide(double value) => new XYZ(X / value, Y / value, Z / value);

        public XYZ Negate() => Multiply(-1);

        public double DotProduct(XYZ other) => X * other.X + Y * other.Y + Z * other.Z;

        public XYZ CrossProduct(XYZ other) => new XYZ(Y * other.Z - Z * other.Y, Z * other.X - X * other.Z, X * other.Y - Y * other.X);

        public XYZ Normalize() => Divide(GetLength());

        public double DistanceTo(XYZ other) => Subtract(other).GetLength();

        public bool IsAlmostEqualTo(XYZ other) => IsAlmostEqualTo(other, 1e-9);

        public bool IsAlmostEqualTo(XYZ other, double tolerance) => DistanceTo(other) <= tolerance;

        public static XYZ operator +(XYZ a, XYZ b) => a.Add(b);

        public static XYZ operator -(XYZ a, XYZ b) => a.Subtract(b);

        public static XYZ operator -(XYZ a) => a.Negate();

        public static XYZ operator *(XYZ a, double value) => a.Multiply(value);

        public static XYZ operator *(double value, XYZ a) => a.Multiply(value);

        public static XYZ operator /(XYZ a, double value) => a.Divide(value);

        public override string ToString() => "(" + X + ", " + Y + ", " + Z + ")";
    }
}
