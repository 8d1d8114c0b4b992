// Stand-in for the GDF game framework (see README.md): a room holds the instances, the camera and
// the 2D elements, and runs them frame by frame. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Urho;
using Urho.Gui;
using GDF.Enums;

namespace GDF
{
	public class Room
	{
		public readonly string Name;
		public int FrameCount;
		public Camera Camera = new Camera();
		public Cursor Cursor = new Cursor();
		public Color BackgroundColor;
		public Vector3 Size;
		public float UIHeight => 32f * Game.Height / Game.Width;
		internal bool Deleted;
		internal readonly List<Instance> Instances = new List<Instance>();
		internal readonly OrderedDictionary<string, Element2d> Elements = new OrderedDictionary<string, Element2d>();
		internal byte NetworkId;
		uint lastId;

		public Room(string name)
		{
			Name = name;
		}

		protected virtual void Start() { }
		protected virtual void Step() { }
		internal void RunStart() => Start();

		/// <summary>Messages, then every instance in creation order (move, then step), then the room.</summary>
		internal void RunFrame()
		{
			FrameCount++;
			ReceiveMessages();
			foreach (Instance instance in Instances.ToArray())
			{
				if (instance.Destroyed) continue;
				instance.Position_previous = instance.Position;
				instance.Position += instance.Speed;
				instance.FrameCount++;
				instance.RunStep();
			}
			Step();
			SendMessages();
		}

		internal virtual void ReceiveMessages() { }
		internal virtual void SendMessages() { }
		internal virtual void Created(InstanceMultiplay instance) { }

		public void RemoveGrid() { }

		public bool GetKey(Key key) => Game.Input.IsDown(key);
		public bool GetKeyPress(Key key) => Game.Input.IsPressed(key);

		#region instances
		public Instance InstanceCreate(float x, float y, float z, Type type) => InstanceCreate(new Vector3(x, y, z), type);

		public Instance InstanceCreate(Vector3 position, Type type)
		{
			Instance instance = (Instance)Activator.CreateInstance(type, ((uint)NetworkId << 24) | ++lastId);
			if (instance is InstanceMultiplay multiplay)
			{
				multiplay.IsMaster = true;
				multiplay.OwnerNetworkId = NetworkId;
			}
			Add(instance, position);
			return instance;
		}

		/// <summary>Puts the instance in the room and runs its Start at once.</summary>
		internal void Add(Instance instance, Vector3 position)
		{
			instance.Room = this;
			instance.Position = instance.Position_previous = instance.StartPosition = position;
			Instances.Add(instance);
			if (instance is InstanceMultiplay multiplay && multiplay.IsMaster) Created(multiplay);
			instance.RunStart();
		}

		internal static bool OfType(Instance instance, Type type, bool includeChildren) =>
			includeChildren ? type.IsInstanceOfType(instance) : instance.GetType() == type;

		public Instance GetInstanceByType(Type type, bool includeChildren = true) =>
			Instances.FirstOrDefault(i => OfType(i, type, includeChildren));

		public Instance[] GetInstancesByType(Type type, bool includeChildren = true) =>
			Instances.Where(i => OfType(i, type, includeChildren)).ToArray();

		public bool InstanceExists(Type type) => GetInstanceByType(type) != null;
		public bool InstanceExists(uint id) => Instances.Any(i => i.Id == id);

		/// <summary>
		/// The ray runs along +Z from the cursor's world point, starting at the camera's depth.
		/// </summary>
		public Instance DetectNearestRaycastIntersection_cursorToWorld(Type type, out Vector3 position, float maxDistance, bool includeChildren)
		{
			Instance nearest = null;
			float nearestZ = float.MaxValue;
			foreach (Instance instance in GetInstancesByType(type, includeChildren))
			{
				float? z = instance.Collider.RayEntry(instance.Position, Game.Input.MouseX, Game.Input.MouseY);
				if (z == null || z < Camera.Position.Z || z - Camera.Position.Z > maxDistance || z >= nearestZ) continue;
				nearest = instance;
				nearestZ = z.Value;
			}
			position = nearest == null ? Vector3.Zero : new Vector3(Game.Input.MouseX, Game.Input.MouseY, nearestZ);
			return nearest;
		}
		#endregion

		#region 2D
		T Add2d<T>(string name, T element, float x, float y, float width, float height, Depth depth) where T : Element2d
		{
			element.Name = name;
			element.X = x;
			element.Y = y;
			element.Width = width;
			element.Height = height;
			element.Depth = depth;
			Elements[name] = element;
			return element;
		}

		public Text2d Text2dCreate(string name, string text, float x, float y, float size, bool centered, Depth depth = default)
		{
			Text2d element = Add2d(name, new Text2d(text), x, y, 0, 0, depth);
			element.Size = size;
			element.Centered = centered;
			return element;
		}

		public Rectangle2d Rectangle2dCreate(string name, float x, float y, float width, float height, Depth depth) =>
			Add2d(name, new Rectangle2d(), x, y, width, height, depth);

		public TextInput2d TextInput2dCreate(string name, float x, float y, float width, float height, Depth depth) =>
			Add2d(name, new TextInput2d(), x, y, width, height, depth);

		public Button2d Button2dCreate(string name, string image, float x, float y, float width, float height, Depth depth) =>
			Add2d(name, new Button2d { Image = image }, x, y, width, height, depth);

		public Image2d Image2dCreate(string name, string image, float x, float y, float width, float height, Depth depth) =>
			Add2d(name, new Image2d { Image = image }, x, y, width, height, depth);

		internal Element2d GetElement(string name) => Elements.TryGetValue(name, out Element2d element) ? element : null;
		public Text2d GetText2d(string name) => GetElement(name) as Text2d;
		public Rectangle2d GetRectangle2d(string name) => GetElement(name) as Rectangle2d;
		public Button2d GetButton2d(string name) => GetElement(name) as Button2d;
		public Image2d GetImage2d(string name) => GetElement(name) as Image2d;
		public bool Element2dExists(string name) => Elements.ContainsKey(name);
		public void Element2dDestroy(string name) => Elements.Remove(name);
		#endregion
	}

	public class Camera
	{
		public Vector3 Position, Rotation;
		public float FieldOfView;
		public float X { get => Position.X; set => Position.X = value; }
		public float Y { get => Position.Y; set => Position.Y = value; }

		public void SetCameraMode_Free() { }
	}
}
