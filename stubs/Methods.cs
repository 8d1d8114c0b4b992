// Stand-in for the GDF game framework (see README.md): the maths helpers and the MAC address.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using Urho;

namespace GDF
{
	public static class Methods
	{
		public static string DefaultMacAddress()
		{
			NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces()
				.FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length > 0);
			return adapter == null ? "" : string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
		}

		/// <summary>Degrees from a towards b in the X/Z plane: 0 along +X, 90 along +Z.</summary>
		public static float _2D_DirectionBetweenPoints(Vector3 a, Vector3 b)
		{
			return CorrectAngle(MathF.Atan2(b.Z - a.Z, b.X - a.X) * 180f / MathF.PI);
		}

		public static Vector3 _2D_PointInDirection(Vector3 p, float angle, float distance)
		{
			float radians = angle * MathF.PI / 180f;
			return new Vector3(p.X + MathF.Cos(radians) * distance, p.Y, p.Z + MathF.Sin(radians) * distance);
		}

		public static Vector3 _2D_PositionAdd(Vector3 p, float angle, float distance) => _2D_PointInDirection(p, angle, distance);

		public static float _3D_DistanceBetweenPoints(Vector3 a, Vector3 b) => (b - a).LengthFast;

		public static float CorrectAngle(float angle)
		{
			angle %= 360f;
			return angle < 0 ? angle + 360f : angle;
		}
	}
}
