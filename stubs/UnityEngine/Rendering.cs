// Stand-in for Unity's art and rendering types. Nothing is drawn: they keep the values the code sets. Sprites,
// textures, materials, shaders and audio clips are blank placeholders named after their path; the Animator keeps
// its parameters and has no states (controllers are art); an AudioSource records what it was asked to play.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Sprite : Object { }
	public class Texture : Object { }
	public class Texture2D : Texture { }
	public class AudioClip : Object { }

	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Shader shader { get; set; }
	}

	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		public TextAsset() : this(new byte[0]) { }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public byte[] bytes { get { return m_Bytes; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes); } }
	}

	public class ScriptableObject : Object { }

	public class Canvas : Behaviour { }

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material material { get; set; }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class ParticleSystem : Component
	{
		public void Play() { }
	}

	public struct AnimatorStateInfo
	{
		public bool IsName(string name) { return false; }
	}

	public class Animator : Behaviour
	{
		Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();

		public static int StringToHash(string name)
		{
			unchecked
			{
				int h = (int)2166136261;
				foreach (char ch in name) h = (h ^ ch) * 16777619;
				return h;
			}
		}
		public void SetBool(int id, bool value) { m_Bools[id] = value; }
		public bool GetBool(int id) { return m_Bools.TryGetValue(id, out bool v) && v; }
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
		internal override void OnCloned() { m_Bools = new Dictionary<int, bool>(m_Bools); }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool mute { get; set; }
		public bool loop { get; set; }
		public void Play() { }
		public void PlayOneShot(AudioClip c) { }
	}
}
