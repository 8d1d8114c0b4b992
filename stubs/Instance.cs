// Stand-in for the GDF game framework (see README.md): instances that move by Speed and collide by
// their colliders. Models are only kept as state; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Urho;
using GDF.Enums;

namespace GDF
{
	public class Instance
	{
		public readonly uint Id;
		public Vector3 Position_previous, StartPosition;
		public Vector3 Speed, FacingDirectionSpeed;
		public readonly Model Model = new Model();
		public readonly Collider Collider = new Collider();
		public int FrameCount;
		internal Room Room;
		internal bool Destroyed;
		Vector3 position;

		public Instance(uint id)
		{
			Id = id;
		}

		public Vector3 Position { get => position; set => position = value; }
		public float X { get => position.X; set => position.X = value; }
		public float Y { get => position.Y; set => position.Y = value; }
		public float Z { get => position.Z; set => position.Z = value; }

		protected virtual void Start() { }
		protected virtual void Step_Master() { }
		protected virtual void Step_Slave() { }
		internal void RunStart() => Start();
		internal virtual bool Master => true;

		internal void RunStep()
		{
			if (Master) Step_Master();
			else Step_Slave();
		}

		public virtual void Destroy(bool sync)
		{
			Destroyed = true;
			Room?.Instances.Remove(this);
		}

		public bool GetKey(Key key) => Game.Input.IsDown(key);
		public bool GetKeyPress(Key key) => Game.Input.IsPressed(key);

		internal virtual string Describe() => GetType().Name + " " + Id + " " + Position;

		#region collisions
		/// <summary>The other instances of the type in the room; this instance never counts.</summary>
		IEnumerable<Instance> others(Type type, bool includeChildren) =>
			Room == null ? Enumerable.Empty<Instance>() : Room.Instances.Where(i => i != this && Room.OfType(i, type, includeChildren));

		bool overlapsAt(Vector3 at, Instance other) => Collider.Overlaps(at, other.Collider, other.Position);

		public bool DetectCollision(Type type, bool includeChildren = true) => DetectCollisions(type, includeChildren).Length > 0;
		public bool DetectCollision(Instance other) => other != this && overlapsAt(position, other);

		public Instance[] DetectCollisions(Type type, bool includeChildren) =>
			others(type, includeChildren).Where(i => overlapsAt(position, i)).ToArray();

		public Instance[] CollisionsAtPosition(Vector3 offset, Type type) =>
			others(type, true).Where(i => overlapsAt(position + offset, i)).ToArray();

		public bool CollisionsAtPosition(Vector3 offset, Instance other, bool relative) =>
			other != this && overlapsAt(relative ? position + offset : offset, other);

		public Instance InstanceNearest(Type type, bool includeChildren) =>
			others(type, includeChildren).OrderBy(i => (i.Position - position).LengthFast).FirstOrDefault();
		#endregion
	}

	/// <summary>The shape that is drawn: only its state is kept.</summary>
	public class Model
	{
		public string Shape = "", Texture = "";
		public Vector3 Size = Vector3.One;
		public Vector3 Rotation;
		public Material Material;
		public Color Color;

		public void SetBox() => Shape = "box";
		public void SetSphere() => Shape = "sphere";
		public void SetTexture(string file, float u = 1, float v = 1) => Texture = file;

		public void SetMaterial(Material material, Color color = default)
		{
			Material = material;
			Color = color;
		}

		public void SetColor(Color color) => Color = color;
		public void Delete() => Shape = "";
	}

	/// <summary>An axis-aligned box of its full size, or a sphere of a diameter, around the instance's position.</summary>
	public class Collider
	{
		public Vector3 Size;
		bool box, sphere;

		public void SetBox(Vector3 size)
		{
			Size = size;
			box = true;
			sphere = false;
		}

		public void SetSphere(float diameter)
		{
			Size = Vector3.One * diameter;
			sphere = true;
			box = false;
		}

		public void Delete() => box = sphere = false;

		internal bool Overlaps(Vector3 at, Collider other, Vector3 otherAt)
		{
			if (box && other.box)
				return MathF.Abs(at.X - otherAt.X) < (Size.X + other.Size.X) / 2
					&& MathF.Abs(at.Y - otherAt.Y) < (Size.Y + other.Size.Y) / 2
					&& MathF.Abs(at.Z - otherAt.Z) < (Size.Z + other.Size.Z) / 2;
			if (sphere && other.sphere)
				return (at - otherAt).LengthFast < (Size.X + other.Size.X) / 2;
			if (sphere && other.box)
				return sphereTouchesBox(at, Size.X / 2, otherAt, other.Size);
			if (box && other.sphere)
				return sphereTouchesBox(otherAt, other.Size.X / 2, at, Size);
			return false;
		}

		static bool sphereTouchesBox(Vector3 centre, float radius, Vector3 boxAt, Vector3 boxSize)
		{
			Vector3 nearest = new Vector3(
				Math.Clamp(centre.X, boxAt.X - boxSize.X / 2, boxAt.X + boxSize.X / 2),
				Math.Clamp(centre.Y, boxAt.Y - boxSize.Y / 2, boxAt.Y + boxSize.Y / 2),
				Math.Clamp(centre.Z, boxAt.Z - boxSize.Z / 2, boxAt.Z + boxSize.Z / 2));
			return (centre - nearest).LengthFast < radius;
		}

		/// <summary>Where a ray along +Z through (x, y) enters this collider, or null when it misses.</summary>
		internal float? RayEntry(Vector3 at, float x, float y)
		{
			if (box && MathF.Abs(x - at.X) <= Size.X / 2 && MathF.Abs(y - at.Y) <= Size.Y / 2)
				return at.Z - Size.Z / 2;
			float squared = (Size.X / 2) * (Size.X / 2) - (x - at.X) * (x - at.X) - (y - at.Y) * (y - at.Y);
			if (sphere && squared >= 0)
				return at.Z - MathF.Sqrt(squared);
			return null;
		}
	}
}
