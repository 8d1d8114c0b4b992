// Stand-in for the Urho engine (see README.md): the vector types and key names the game uses.
using System;
using System.Globalization;

namespace Urho
{
	public struct Vector3
	{
		public float X, Y, Z;

		public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

		public static readonly Vector3 Zero = new Vector3(0, 0, 0);
		public static readonly Vector3 One = new Vector3(1, 1, 1);

		/// <summary>
		/// LengthFast here takes the exact square root, whereas Urho's LengthFast gives an
		/// approximation through a fast inverse square root.
		/// </summary>
		public float LengthFast => MathF.Sqrt(X * X + Y * Y + Z * Z);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.X * f, a.Y * f, a.Z * f);
		public static Vector3 operator *(float f, Vector3 a) => a * f;
		public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public override bool Equals(object o) => o is Vector3 v && v == this;
		public override int GetHashCode() => HashCode.Combine(X, Y, Z);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", X, Y, Z);
	}

	public struct Vector2
	{
		public float X, Y;

		public Vector2(float x, float y) { X = x; Y = y; }
	}

	public enum Key { Left, Right, Up, Down, Return, Delete, Q, Esc, Backspace, A, D, W, S, LShift }
}

namespace Urho.Gui
{
	public class Cursor
	{
		public bool Visible;
	}
}
