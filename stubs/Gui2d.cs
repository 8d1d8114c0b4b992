// Stand-in for the GDF game framework (see README.md): the 2D interface elements, kept as named
// state on their room. Nothing is drawn; `show` prints them.
using Urho;
using GDF.Enums;

namespace GDF
{
	public abstract class Element2d
	{
		public string Name;
		public float X, Y, Width, Height;
		public Depth Depth;
		public bool Visible = true;

		internal virtual string Describe() => GetType().Name + " " + Name + (Visible ? "" : " hidden");
	}

	public class Text2d : Element2d
	{
		string text;
		public float Size;
		public bool Centered;
		public Color Color = Color.White;

		public Text2d(string text) { this.text = text; }

		public void SetText(string text) => this.text = text;
		public string GetText() => text;
		public void SetColor(Color color) => Color = color;
		public void SetFont(float size) => Size = size;

		internal override string Describe() => base.Describe() + " \"" + text + "\" " + Color;
	}

	public class Rectangle2d : Element2d
	{
		public float BorderSize;
		public Color FillColor;
		public Color BorderColor;

		public void SetColor(Color color) => BorderColor = color;
	}

	public class TextInput2d : Element2d
	{
		readonly Text2d text = new Text2d("");
		public Color FillColor;

		public Text2d GetText2d() => text;
		public string GetInput() => text.GetText();

		internal override string Describe() => base.Describe() + " \"" + text.GetText() + "\"";
	}

	public class Button2d : Element2d
	{
		readonly Text2d text = new Text2d("");
		public string Image;
		public Color Color;
		public bool Active = true;
		public Vector2 TextOffset;

		public void SetColor(Color color) => Color = color;
		public Text2d GetText2d() => text;
		public bool IsClicked() => Active && Game.Input.Clicked(Name);

		internal override string Describe() => base.Describe() + " \"" + text.GetText() + "\"" + (Active ? "" : " inactive");
	}

	public class Image2d : Element2d
	{
		public string Image;
		public Color Color;
		public float Rotation;

		public void SetColor(Color color) => Color = color;

		internal override string Describe() => base.Describe() + " " + Image + " " + Color;
	}
}
